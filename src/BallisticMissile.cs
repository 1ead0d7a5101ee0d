/*
 * Moves a missile along a closed-form parabola from the spot where Initialize was called, placing
 * it each frame with BallisticPredictor.PositionAt at the elapsed time rather than integrating
 * velocity. Between the old and new positions it sphere-casts for the first collider that is not
 * part of the owner. On a hit, or after maxLifetime, Explode runs once: it applies area damage,
 * spawns a burst and plays a sound, then destroys the missile. Until Initialize is called, Update
 * does nothing. The static buffers are shared by all missiles and are filled and read within a
 * single call.
 */
using System.Collections.Generic;
using UnityEngine;

// Missile balistico: traiettoria analitica + sphere cast swept per la collisione, danno ad area sui PlayerHealth.
public class BallisticMissile : MonoBehaviour
{
    [SerializeField] private GameObject explosionPrefab; // opzionale: se null usa il burst placeholder
    [SerializeField] private float damage = 30f;
    [SerializeField] private float explosionRadius = 4f;
    /// <summary>
    /// Fraction of damage dealt at the edge of explosionRadius; with 30 damage and 0.3, a target at
    /// the edge takes 9.
    /// </summary>
    [SerializeField] private float edgeDamagePercent = 0.3f;
    [SerializeField] private LayerMask hitMask = ~0;
    [SerializeField] private float collisionRadius = 0.35f;
    [SerializeField] private float armDelay = 0.05f;     // evita il detonate-on-launch (overlap al t=0)
    [SerializeField] private float maxLifetime = 15f;    // safety net anti-boot-volante
    [SerializeField] private AudioClip flyLoopClip;       // ronzio della traiettoria
    [SerializeField] private AudioClip explosionClip;     // burst sincronizzato con l'esplosione
    [SerializeField] private float flyVolume = 0.6f;
    [SerializeField] private float explosionVolume = 1f;

    /// <summary>
    /// Only the first 8 sweep hits and 32 overlapping colliders are examined per query.
    /// </summary>
    private static readonly RaycastHit[] hitBuffer = new RaycastHit[8];
    private static readonly Collider[] overlapBuffer = new Collider[32];
    private static readonly Dictionary<PlayerHealth, float> damageMap = new Dictionary<PlayerHealth, float>();

    private Vector3 origin, initialVelocity;
    private float gravity, elapsed;
    private Transform owner;
    private bool launched, exploded;

    public void Initialize(Vector3 v0, float gravityMagnitude, Transform ownerRoot)
    {
        // The current position becomes the parabola's origin, so the missile must already be at
        // the launch point. v0 and gravityMagnitude must match the values used to compute the
        // launch, or the path will miss the aim point.
        origin = transform.position;
        initialVelocity = v0;
        gravity = gravityMagnitude;
        owner = ownerRoot;
        elapsed = 0f;
        launched = true;
        // The guard skips LookRotation for a near-zero vector, which has no direction.
        if (v0.sqrMagnitude > 0.01f)
        {
            transform.rotation = Quaternion.LookRotation(v0.normalized);
        }

        if (flyLoopClip != null)
        {
            var src = gameObject.AddComponent<AudioSource>();
            AudioManager.RouteToSFX(src);
            src.clip = flyLoopClip;
            src.loop = true;
            src.volume = flyVolume;
            // Fully 3D sound with linear falloff between 8 and 100 units.
            src.spatialBlend = 1f;
            src.minDistance = 8f;
            src.maxDistance = 100f;
            src.rolloffMode = AudioRolloffMode.Linear;
            // Fase random: i missili non suonano in sincronia perfetta.
            src.time = UnityEngine.Random.value * flyLoopClip.length;
            src.Play();
        }
    }

    private void Update()
    {
        if (!launched || exploded)
        {
            return;
        }

        elapsed += Time.deltaTime;

        if (elapsed >= maxLifetime)
        {
            // A timeout has no surface, so the backward facing direction stands in as the burst
            // normal.
            Explode(transform.position, -transform.forward);
            return;
        }

        Vector3 pos0 = transform.position;
        Vector3 pos1 = BallisticPredictor.PositionAt(origin, initialVelocity, gravity, elapsed);
        Vector3 delta = pos1 - pos0;
        float dist = delta.magnitude;

        // Swept + armed: cattura il primo impatto lungo il passo anche se l'analitico ha teletrasportato oltre.
        if (elapsed >= armDelay && dist > 0.0001f && TryFindHit(pos0, delta / dist, dist, out RaycastHit hit))
        {
            transform.position = hit.point;
            Explode(hit.point, hit.normal);
            return;
        }

        transform.position = pos1;
        // The velocity is the derivative of the parabola. For example, with 20 upward, g 9.81 and
        // t 2, the vertical part is 20 - 19.62 = 0.38.
        Vector3 velocity = initialVelocity + Vector3.down * (gravity * elapsed);
        if (velocity.sqrMagnitude > 0.01f)
        {
            transform.rotation = Quaternion.LookRotation(velocity.normalized);
        }
    }

    /// <summary>
    /// Spherecast hits come back in no particular order, so the nearest one is found by distance.
    /// Colliders under the owner are skipped, so a missile never hits whoever fired it.
    /// </summary>
    private bool TryFindHit(Vector3 from, Vector3 dir, float dist, out RaycastHit best)
    {
        best = default(RaycastHit);
        int count = Physics.SphereCastNonAlloc(from, collisionRadius, dir, hitBuffer, dist, hitMask, QueryTriggerInteraction.Ignore);
        float bestDist = float.MaxValue;
        bool found = false;
        for (int i = 0; i < count; i++)
        {
            RaycastHit h = hitBuffer[i];
            if (owner != null && h.collider.transform.IsChildOf(owner))
            {
                continue;
            }
            if (h.distance < bestDist)
            {
                bestDist = h.distance;
                best = h;
                found = true;
            }
        }
        return found;
    }

    // Idempotente: il guard + Destroy garantiscono un solo burst.
    private void Explode(Vector3 point, Vector3 normal)
    {
        if (exploded)
        {
            return;
        }
        exploded = true;
        // Damage is applied before the missile is destroyed, at the point of impact.
        ApplyAreaDamage(point);

        if (explosionPrefab != null)
        {
            Quaternion rot = normal.sqrMagnitude > 0.01f ? Quaternion.LookRotation(normal) : Quaternion.identity;
            // The prefab instance removes itself after 6 seconds.
            Destroy(Instantiate(explosionPrefab, point, rot), 6f);
        }
        else
        {
            MissileFX.SpawnExplosion(point, explosionRadius);
        }
        MissileFX.PlayAt(explosionClip, point, explosionVolume, 15f, 160f);
        Destroy(gameObject);
    }

    // Punto piu' vicino sui bounds del collider: min distanza per target, poi un singolo TakeDamage proporzionale.
    private void ApplyAreaDamage(Vector3 point)
    {
        // A target with several colliders is damaged once, using its nearest collider. The static
        // map is cleared first because it is shared between calls.
        int count = Physics.OverlapSphereNonAlloc(point, explosionRadius, overlapBuffer, hitMask, QueryTriggerInteraction.Ignore);
        damageMap.Clear();
        for (int i = 0; i < count; i++)
        {
            Collider c = overlapBuffer[i];
            PlayerHealth hp = c.GetComponentInParent<PlayerHealth>();
            if (hp == null)
            {
                continue;
            }
            // The closest point on the axis-aligned bounds gives distance 0 when the impact lies
            // inside the box.
            float d = Vector3.Distance(point, c.bounds.ClosestPoint(point));
            if (!damageMap.TryGetValue(hp, out float stored) || d < stored)
            {
                damageMap[hp] = d;
            }
        }

        foreach (KeyValuePair<PlayerHealth, float> kv in damageMap)
        {
            // Example: radius 4, distance 2 gives frac 0.5, so Lerp(30, 9, 0.5) is 19.5 damage.
            float frac = Mathf.Clamp01(kv.Value / explosionRadius);
            float dmg = Mathf.Lerp(damage, damage * edgeDamagePercent, frac);
            kv.Key.TakeDamage(dmg, false);
        }
    }

    private void OnDrawGizmosSelected()
    {
        // Orange shows the damage radius and yellow the collision sphere.
        Gizmos.color = new Color(1f, 0.3f, 0f, 0.6f);
        Gizmos.DrawWireSphere(transform.position, explosionRadius);
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position, collisionRadius);
    }
}
