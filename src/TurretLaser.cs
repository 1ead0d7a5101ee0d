/*
 * Runs a timed laser attack against the object tagged Player. Each frame Update aims the head at a
 * predicted player position, starts LaserAttackRoutine once nextFireTime has passed and, while
 * isFiring is set, redraws the beams and applies damage. The coroutine owns the sequence: it plays
 * the charge sound, waits chargeDuration, enables the line renderers with a looping shot sound for
 * laserDuration, then shuts everything off and schedules the next attack. The isFiring and
 * attackRoutine fields are shared with Update: they freeze tracking during a shot and allow only
 * one attack at a time.
 */
using UnityEngine;

/// <summary>
/// TurretLaser - Torreta inmóvil/móvil lenta con dos cañones que perseguidos al jugador.
/// Dispara dos líneas visuales que hacen daño por tiempo, tipo energía.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class TurretLaser : MonoBehaviour
{
    [Header("Targeting")]
    [SerializeField] private Transform head;              // Cabeza que rota hacia el jugador
    [SerializeField] private float rotationSpeed = 8f;    // Velocidad de rotación hacia el blanco
    [SerializeField] private float leadTime = 0.35f;      // Predicción de posición futura del jugador

    [Header("Laser Settings")]
    [SerializeField] private Transform[] firePoints;      // Puntos de disparo desde los cañones
    [SerializeField] private LineRenderer[] laserRenderers; // LineRenderers para visualizar la línea
    [SerializeField] private float fireInterval = 5f;     // Tiempo entre disparos (cooldown entre ataques)
    [SerializeField] private float chargeDuration = 1.2f; // Tiempo de advertencia antes del disparo
    [SerializeField] private float laserDuration = 2f;    // Duración del disparo del láser
    [SerializeField] private float maxDistance = 100f;    // Alcance máximo
    [SerializeField] private float damagePerSecond = 25f; // Daño continuo por segundo al jugador
    /// <summary>
    /// ~0 sets every bit, so by default the beams can hit all layers.
    /// </summary>
    [SerializeField] private LayerMask hitLayers = ~0;    // Capas que puede golpear

    [Header("Audio")]
    [SerializeField] private AudioClip energyChargeClip;  // Sonido de carga
    [SerializeField] private AudioClip laserShotClip;     // Sonido de disparo láser

    [Header("Visuals")]
    [SerializeField] private float textureScrollSpeed = 5f; // Velocidad del scroll del material láser
    [SerializeField] private string textureProperty = "_BaseMap";

    [Header("References")]
    [SerializeField] private Transform targetPlayer;

    private AudioSource audioSource;
    /// <summary>
    /// Used only to read the player's velocity for aim prediction; without it the turret aims at
    /// the player's current position.
    /// </summary>
    private Rigidbody playerRb;
    private bool isFiring;
    /// <summary>
    /// Absolute Time.time at which the next charge may begin.
    /// </summary>
    private float nextFireTime;
    private Coroutine attackRoutine;

    private void Start()
    {
        audioSource = GetComponent<AudioSource>();

        if (targetPlayer == null)
        {
            GameObject player = GameObject.FindGameObjectWithTag("Player");
            if (player != null) targetPlayer = player.transform;
        }

        if (targetPlayer != null)
        {
            playerRb = targetPlayer.GetComponent<Rigidbody>();
        }

        DisableLasers();
        // The first attack waits a full interval after start.
        nextFireTime = Time.time + fireInterval;
    }

    private void OnDisable()
    {
        // Stopping the attack and clearing the handle and flags lets Update start a fresh attack
        // after re-enabling, once the rescheduled nextFireTime has passed.
        if (attackRoutine != null) StopCoroutine(attackRoutine);
        attackRoutine = null;
        isFiring = false;
        DisableLasers();

        if (audioSource != null)
        {
            audioSource.Stop();
            audioSource.loop = false;
        }

        nextFireTime = Time.time + fireInterval;
    }

    private void Update()
    {
        if (targetPlayer == null || head == null) return;

        // Mantener la torreta apuntando al jugador (predictiva)
        if (!isFiring)
        {
            // Tracking continues during the charge but stops while firing, so the head keeps the
            // rotation it had when firing began.
            TrackTargetPredictive();
        }

        // Comprobar si es hora de comenzar la secuencia de disparo
        if (Time.time >= nextFireTime && attackRoutine == null)
        {
            // A null attackRoutine is the only guard against overlapping attacks, and the
            // coroutine clears it at its end. With the defaults, one full cycle is 1.2 s of
            // charge, 2 s of beam and 5 s of cooldown, 8.2 s in all.
            attackRoutine = StartCoroutine(LaserAttackRoutine());
        }

        // Actualizar las visualizaciones y daño por segundo mientras dispare
        if (isFiring)
        {
            UpdateLaserBeams();
            AnimateBeamTexture();
        }
    }

    private void TrackTargetPredictive()
    {
        Vector3 targetVelocity = playerRb != null ? playerRb.linearVelocity : Vector3.zero;
        // Linear lead: a player at x=10 moving at 20 along x is aimed at x=17 with leadTime 0.35.
        Vector3 predictedPosition = targetPlayer.position + targetVelocity * leadTime;

        Vector3 directionToTarget = predictedPosition - head.position;
        // Skips a near-zero direction, for which LookRotation has no meaningful rotation.
        if (directionToTarget.sqrMagnitude > 0.001f)
        {
            Quaternion lookRotation = Quaternion.LookRotation(directionToTarget);
            // Each frame the head moves a fraction deltaTime*rotationSpeed of the remaining angle,
            // about 13% at 60 fps with the default 8, so it eases toward the target instead of
            // snapping.
            head.rotation = Quaternion.Slerp(head.rotation, lookRotation, Time.deltaTime * rotationSpeed);
        }
    }

    private System.Collections.IEnumerator LaserAttackRoutine()
    {
        // 1. Carga (audio de advertencia)
        if (energyChargeClip != null && audioSource != null)
        {
            audioSource.PlayOneShot(energyChargeClip);
        }

        // Esperar carga
        yield return new WaitForSeconds(chargeDuration);

        // 2. Disparar Láseres
        isFiring = true;
        EnableLasers(true);

        // Iniciar sonido de disparo en bucle
        if (laserShotClip != null && audioSource != null)
        {
            audioSource.clip = laserShotClip;
            // The shot clip loops on the same AudioSource for the whole beam and is stopped
            // explicitly afterwards, unlike the one-shot charge sound.
            audioSource.loop = true;
            audioSource.Play();
        }

        // Tiempo hasta que se acaba el disparo
        float elapsedTime = 0f;
        while (elapsedTime < laserDuration)
        {
            elapsedTime += Time.deltaTime;
            yield return null;
        }

        // 3. Apagar Láseres
        if (audioSource != null && audioSource.isPlaying)
        {
            audioSource.Stop();
            audioSource.loop = false;
        }

        EnableLasers(false);
        isFiring = false;
        // The cooldown is measured from the end of the beam, not from the start of the charge.
        nextFireTime = Time.time + fireInterval;
        attackRoutine = null;
    }

    private void AnimateBeamTexture()
    {
        if (textureScrollSpeed == 0f || laserRenderers == null)
        {
            return;
        }

        // The offset is derived from Time.time on each call rather than accumulated.
        float currentOffset = -(Time.time * textureScrollSpeed);
        Vector2 offset = new Vector2(currentOffset, 0f);

        foreach (LineRenderer lr in laserRenderers)
        {
            if (lr == null)
            {
                continue;
            }

            // Renderer.material returns a per-renderer instance, so each beam's offset is set on
            // its own copy rather than on the shared asset.
            Material mat = lr.material;
            if (mat.HasProperty(textureProperty))
            {
                mat.SetTextureOffset(textureProperty, offset);
            }
        }
    }

    private void UpdateLaserBeams()
    {
        if (firePoints == null || laserRenderers == null) return;

        // Fire points and renderers are paired by index, and any extra entries in the longer array
        // are ignored.
        int count = Mathf.Min(firePoints.Length, laserRenderers.Length);
        for (int i = 0; i < count; i++)
        {
            Transform firePoint = firePoints[i];
            LineRenderer lineRenderer = laserRenderers[i];

            if (firePoint == null || lineRenderer == null) continue;

            Vector3 startPos = firePoint.position;
            Vector3 endPos = startPos + firePoint.forward * maxDistance;

            // Raycast para detectar impacto real
            if (Physics.Raycast(startPos, firePoint.forward, out RaycastHit hit, maxDistance, hitLayers, QueryTriggerInteraction.Ignore))
            {
                // The beam stops at the first non-trigger collider on hitLayers; when nothing is
                // hit, it keeps its full maxDistance length.
                endPos = hit.point;

                // Aplicar daño continuo al jugador si el rayo lo golpea
                PlayerHealth health = hit.collider.GetComponentInParent<PlayerHealth>();
                if (health != null)
                {
                    // Damage is applied per frame, so 25 per second at 60 fps is about 0.42 per
                    // frame per beam, and two beams on the player double it. The health lookup
                    // walks up from the collider, so hits on a child collider still count.
                    health.TakeDamage(damagePerSecond * Time.deltaTime, true);
                }
            }

            lineRenderer.SetPosition(0, startPos);
            lineRenderer.SetPosition(1, endPos);
        }
    }

    private void EnableLasers(bool state)
    {
        if (laserRenderers == null) return;
        foreach (var lr in laserRenderers)
        {
            // Null entries are skipped.
            if (lr != null) lr.enabled = state;
        }
    }

    private void DisableLasers()
    {
        EnableLasers(false);
    }
}
