/*
 * Turns physical crashes of the player ship into sparks, a hit sound and health loss.
 * OnCollisionEnter filters each contact (ship already dead, cooldown still running, impact too
 * gentle), then passes the crash's relative speed to three steps. The sound and damage steps both
 * map that speed onto the same 0–1 scale between minImpactForce and maxImpactForce. The spark
 * object and audio source are prepared once in Awake and reused for every hit.
 */
using UnityEngine;

[RequireComponent(typeof(PlayerHealth))]
[RequireComponent(typeof(Rigidbody))]
public class ShipCollisionHandler : MonoBehaviour
{
    [Header("Asset References")]
    [SerializeField] private GameObject impactSparksObject;
    [SerializeField] private AudioClip softHitClip;
    [SerializeField] private AudioClip hardHitClip;

    [Header("Impact Parameters")]
    [SerializeField] private float minImpactForce = 2f;
    [SerializeField] private float maxImpactForce = 18f;
    [SerializeField] private float minDamage = 5f;
    [SerializeField] private float maxDamage = 45f;
    /// <summary>
    /// Seconds after a counted impact during which further contacts are ignored, so a scrape that
    /// fires several enter events in a row costs health only once.
    /// </summary>
    [SerializeField] private float collisionCooldown = 0.25f;

    [Header("Audio Settings")]
    [SerializeField, Range(0f, 1f)] private float impactVolume = 0.85f;

    private PlayerHealth playerHealth;
    private AudioSource audioSource;
    private ParticleSystem cachedParticleSystem;
    /// <summary>
    /// Starting at -1 lets the very first impact pass the cooldown check at scene start.
    /// </summary>
    private float lastImpactTime = -1f;

    private void Awake()
    {
        playerHealth = GetComponent<PlayerHealth>();

        // The source is added here at runtime, and spatialBlend 1 makes crash sounds fully 3D at
        // the ship's position.
        audioSource = gameObject.AddComponent<AudioSource>();
        AudioManager.RouteToSFX(audioSource);
        audioSource.playOnAwake = false;
        audioSource.spatialBlend = 1f;

        if (impactSparksObject != null)
        {
            cachedParticleSystem = impactSparksObject.GetComponent<ParticleSystem>();
            // The sparks object stays hidden until the first impact moves it and switches it on.
            impactSparksObject.SetActive(false);
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (playerHealth.IsDead)
            return;

        if (Time.time < lastImpactTime + collisionCooldown)
            return;

        float impactForce = collision.relativeVelocity.magnitude;

        if (impactForce < minImpactForce)
            return;

        lastImpactTime = Time.time;

        // Only the first contact point places the sparks, even when the collision reports several.
        ContactPoint contact = collision.GetContact(0);
        PlayImpactParticles(contact.point, contact.normal);
        PlayCollisionAudio(impactForce);
        ApplyCollisionDamage(impactForce);
    }

    private void PlayImpactParticles(Vector3 point, Vector3 normal)
    {
        if (impactSparksObject == null)
            return;

        impactSparksObject.transform.position = point;
        impactSparksObject.transform.rotation = Quaternion.LookRotation(normal);

        if (!impactSparksObject.activeSelf)
            impactSparksObject.SetActive(true);

        if (cachedParticleSystem != null)
        {
            // Clearing before Play restarts the burst at the new point instead of letting an
            // earlier burst carry on.
            cachedParticleSystem.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            cachedParticleSystem.Play();
        }
    }

    private void PlayCollisionAudio(float force)
    {
        // With defaults, force 10 gives (10-2)/(18-2) = 0.5, so the hard clip plays at volume
        // lerp(0.425, 0.85, 0.5) ≈ 0.64.
        float normalized = Mathf.InverseLerp(minImpactForce, maxImpactForce, force);

        // Falls back to whichever clip is assigned, so a single assigned clip still gives sound
        // for every hit.
        AudioClip clipToPlay = (normalized >= 0.5f && hardHitClip != null) ? hardHitClip : softHitClip;
        if (clipToPlay == null)
            clipToPlay = hardHitClip;

        if (clipToPlay == null)
            return;

        audioSource.pitch = UnityEngine.Random.Range(0.9f, 1.15f);
        audioSource.volume = Mathf.Lerp(impactVolume * 0.5f, impactVolume, normalized);
        audioSource.PlayOneShot(clipToPlay);
    }

    private void ApplyCollisionDamage(float force)
    {
        float normalized = Mathf.InverseLerp(minImpactForce, maxImpactForce, force);
        // With defaults, force 10 gives 25 damage and force 2 gives 5; anything at or past 18 is
        // clamped to 45.
        float damageAmount = Mathf.Lerp(minDamage, maxDamage, normalized);
        playerHealth.TakeDamage(damageAmount, false);
    }
}
