/*
 * Damages the player when it enters this object's trigger or collides with it, at most once per
 * cooldownBetweenHits. After a hit it spawns an impact effect, plays a sound, and can destroy or
 * disable itself. Both physics callbacks feed the same AttemptDamage path along with a contact
 * point.
 */
using UnityEngine;

public class DamageDealer : MonoBehaviour
{
    [Header("Game Logic")]
    [SerializeField] private float damageAmount = 25f;
    [SerializeField] private float cooldownBetweenHits = 1.0f;
    [SerializeField] private bool destroyOnHit = false;
    [SerializeField] private bool disableOnHit = false;

    [Header("Feedback")]
    [SerializeField] private GameObject impactEffectPrefab;
    [SerializeField] private AudioClip impactClip;

    /// <summary>
    /// Starting far in the past lets the first hit land immediately.
    /// </summary>
    private float lastHitTime = -999f;

    private void OnTriggerEnter(Collider other)
    {
        AttemptDamage(other.gameObject, other.ClosestPoint(transform.position));
    }

    private void OnCollisionEnter(Collision collision)
    {
        Vector3 impactPoint = collision.contacts.Length > 0 ? collision.contacts[0].point : transform.position;
        AttemptDamage(collision.gameObject, impactPoint);
    }

    private void AttemptDamage(GameObject target, Vector3 contactPoint)
    {
        if (!target.CompareTag("Player"))
        {
            return;
        }

        if (Time.time - lastHitTime < cooldownBetweenHits)
        {
            return;
        }

        // The cooldown is stamped even when the player has no PlayerHealth, so effects and
        // self-removal still run on that hit.
        lastHitTime = Time.time;

        PlayerHealth health = target.GetComponent<PlayerHealth>();
        if (health != null)
        {
            health.TakeDamage(damageAmount, false);
            Debug.Log($"[DamageDealer] {gameObject.name} infligió {damageAmount} de daño al Player.");
        }

        if (impactEffectPrefab != null)
        {
            Instantiate(impactEffectPrefab, contactPoint, Quaternion.identity);
        }

        if (impactClip != null)
        {
            AudioManager.Instance?.PlaySFX(impactClip, 1f);
        }

        // If both flags are set, destroyOnHit takes precedence.
        if (destroyOnHit)
        {
            Destroy(gameObject);
        }
        else if (disableOnHit)
        {
            gameObject.SetActive(false);
        }
    }
}
