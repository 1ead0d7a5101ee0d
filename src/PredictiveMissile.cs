/*
 * Flies a missile with no gravity at constant speed, turning it each physics step toward the
 * predicted interception point of its target, and explodes it on its first contact. Initialize
 * must be called to set the target, the speed and the lifetime timer; until then FixedUpdate does
 * nothing.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class PredictiveMissile : MonoBehaviour
{
    [SerializeField] private float turnSpeed = 10f;
    [SerializeField] private float lifetime = 7f;
    [SerializeField] private float damage = 25f;
    [SerializeField] private GameObject explosionEffectPrefab;
    [SerializeField] private AudioClip launchSound;
    [SerializeField] private AudioClip explosionSound;

    private Transform targetTransform;
    private Rigidbody targetRb;
    private Rigidbody rb;
    private float speed;
    private bool isInitialized = false;
    private bool hasExploded = false;

    private void Awake()
    {
        rb = GetComponent<Rigidbody>();
        rb.useGravity = false; // Trayectoria directa
        rb.interpolation = RigidbodyInterpolation.Interpolate;
    }

    public void Initialize(Transform target, Rigidbody tRb, float flySpeed)
    {
        targetTransform = target;
        targetRb = tRb;
        speed = flySpeed;
        isInitialized = true;

        if (launchSound != null)
        {
            MissileFX.PlayAt(launchSound, transform.position, 1.0f);
        }

        // The lifetime timer removes the missile if it never hits anything.
        Destroy(gameObject, lifetime);
    }

    private void FixedUpdate()
    {
        if (!isInitialized) return;

        // The default aim is 10 m straight ahead. It is kept when the target is gone, so the
        // missile then flies straight.
        Vector3 predictedPos = transform.position + transform.forward * 10f;

        if (targetTransform != null)
        {
            Vector3 tVel = targetRb != null ? targetRb.linearVelocity : Vector3.zero;
            // The return value is ignored. When no intercept exists the solver outputs the
            // target's current position, so the missile steers straight at it.
            PredictiveSolver.CalculateInterceptionPoint(
                transform.position, targetTransform.position, tVel, speed, out predictedPos);
        }

        Vector3 direction = (predictedPos - transform.position).normalized;

        if (direction != Vector3.zero)
        {
            Quaternion targetRotation = Quaternion.LookRotation(direction);
            // Each step turns the missile part of the way: turnSpeed 10 with a 0.02 s step blends
            // 20% toward the goal rotation.
            rb.MoveRotation(Quaternion.Slerp(rb.rotation, targetRotation, Time.fixedDeltaTime * turnSpeed));
        }

        // The speed stays constant and the velocity follows the facing, so the path bends only
        // through rotation.
        rb.linearVelocity = transform.forward * speed;
    }

    private void OnTriggerEnter(Collider other)
    {
        HandleCollision(other.gameObject, other.ClosestPoint(transform.position));
    }

    private void OnCollisionEnter(Collision collision)
    {
        ContactPoint contact = collision.GetContact(0);
        HandleCollision(collision.gameObject, contact.point);
    }

    private void HandleCollision(GameObject hitObject, Vector3 point)
    {
        // Destroy llega al final del frame: un segundo contacto en el mismo paso no debe explotar otra vez.
        if (hasExploded) return;
        hasExploded = true;

        PlayerHealth health = hitObject.GetComponentInParent<PlayerHealth>();
        if (health != null)
        {
            // Damage goes to a PlayerHealth on the hit object or one of its parents; the missile
            // explodes whether or not one is found.
            health.TakeDamage(damage, false);
        }

        if (explosionEffectPrefab != null)
        {
            Instantiate(explosionEffectPrefab, point, Quaternion.identity);
        }

        if (explosionSound != null)
        {
            MissileFX.PlayAt(explosionSound, point, 1.0f);
        }

        // The missile is destroyed on its first trigger or collision contact.
        Destroy(gameObject);
    }
}
