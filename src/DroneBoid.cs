/*
 * Drives one guard drone from dormant to flocking to attacking to wrecked. A ShutDown drone only
 * checks the player's distance. On detection it wakes itself, alerts nearby drones through the
 * shared SwarmManager, plays a wake-up animation, and then becomes Active. Each Active frame sums
 * steering accelerations into velocity: flocking with other Active drones, wall and area
 * avoidance, and arrival at a formation slot given by the manager. Velocity is clamped to maxSpeed
 * and applied by hand with sphere casts, because the rigidbody stays kinematic until destruction.
 * While the player is in range, a random countdown starts a coroutine that brakes, charges and
 * lunges in a straight line, taking over movement from Update until it ends.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(Animator), typeof(Rigidbody))]
public class DroneBoid : MonoBehaviour
{
    /// <summary>
    /// Hashes of the animator state names, computed once and reused for Play and CrossFade.
    /// </summary>
    private static readonly int AnimShutDown = Animator.StringToHash("ShutDown");
    private static readonly int AnimWakeUp = Animator.StringToHash("WakeUp");
    private static readonly int AnimIdle = Animator.StringToHash("DroneGuard|Idle");
    private static readonly int AnimDestroyed = Animator.StringToHash("Destroyed");

    /// <summary>
    /// This script moves forward through ShutDown, WakingUp and Active; DestroyDrone can reach
    /// Destroyed from any state.
    /// </summary>
    public enum DroneState { ShutDown, WakingUp, Active, Destroyed }

    [Header("Flocking")]
    public float maxSpeed = 4.5f;
    public float maxSteerForce = 8.0f;
    public float neighborRadius = 5f;
    public float separationRadius = 2.8f;
    /// <summary>
    /// Within this distance of its formation slot, the drone's desired speed falls off linearly to
    /// zero.
    /// </summary>
    public float arriveSlowRadius = 2.5f;

    [Header("Detección y Colisión")]
    public float detectionRadius = 7f;
    public LayerMask obstacleLayer;
    public float wallCheckDistance = 2.2f;
    [Tooltip("Radio físico del dron. Ajusta el valor visual en el editor.")]
    public float droneBodyRadius = 0.65f;
    [Tooltip("Si es false, los drones pueden subir por encima del techo por inercia. Recomendado: true.")]
    public bool useHardCeilingClamp = true;

    [Header("Visual y Sonido")]
    public float tiltAmount = 20f;
    public float wakeUpDuration = 1.2f;

    [Header("Ataque (Estilo Espadachín)")]
    public float attackRange = 7.5f;
    public float minAttackInterval = 3f;
    public float maxAttackInterval = 6f;
    public float attackChargeTime = 0.45f;
    public float lungeSpeed = 13f;
    public float lungeDuration = 0.55f;
    /// <summary>
    /// Distance from the player's position, checked on each lunge frame, that counts as a hit.
    /// </summary>
    public float hitRadius = 1.2f;

    [Header("Audio")]
    public AudioClip wakeUpSound;
    public AudioClip flightLoopSound;
    public AudioClip attackEffortSound;
    public AudioClip hitImpactSound;
    public float flightMaxVolume = 0.35f;
    public float sfxVolume = 0.8f;

    /// <summary>
    /// Written by this script; other drones read it while flocking to pick only Active neighbours.
    /// </summary>
    [HideInInspector] public DroneState currentState = DroneState.ShutDown;
    /// <summary>
    /// If left unset, Start looks up the first SwarmManager in the scene.
    /// </summary>
    [HideInInspector] public SwarmManager manager;

    /// <summary>
    /// Movement per second, integrated by hand because the rigidbody is kinematic; other drones
    /// read it for alignment.
    /// </summary>
    private Vector3 velocity;
    /// <summary>
    /// Random per drone, so turbulence and overlap jitter differ between drones at the same moment.
    /// </summary>
    private float noiseSeed;
    private Animator animator;
    private Rigidbody rb;
    private Collider ownCollider;

    private AudioSource sfxSource;
    private AudioSource flightLoopSource;

    /// <summary>
    /// Seconds of in-range time left before the next attack; it only counts down while the player
    /// is within attackRange.
    /// </summary>
    private float attackTimer;
    private bool isAttacking;
    /// <summary>
    /// True only during the lunge phase, when the coroutine moves the drone and Update skips
    /// steering.
    /// </summary>
    private bool isLunging;
    private bool hasHitThisLunge;

    private void Start()
    {
        animator = GetComponent<Animator>();
        rb = GetComponent<Rigidbody>();
        ownCollider = GetComponent<Collider>();

        // Kinematic and without gravity, so only this script moves the drone; DestroyDrone
        // switches physics back on.
        rb.isKinematic = true;
        rb.useGravity = false;
        animator.applyRootMotion = false;

        noiseSeed = Random.Range(0f, 100f);
        SetupAudioSources();

        if (manager == null)
            manager = Object.FindFirstObjectByType<SwarmManager>();

        manager.RegisterDrone(this);

        animator.Play(AnimShutDown);
        // A random first delay (3–6 s with defaults), so a freshly woken swarm does not attack in
        // unison.
        attackTimer = Random.Range(minAttackInterval, maxAttackInterval);
    }

    private void SetupAudioSources()
    {
        sfxSource = gameObject.AddComponent<AudioSource>();
        AudioManager.RouteToSFX(sfxSource);
        sfxSource.spatialBlend = 1f;
        sfxSource.minDistance = 2f;
        sfxSource.maxDistance = 20f;
        sfxSource.playOnAwake = false;

        flightLoopSource = gameObject.AddComponent<AudioSource>();
        AudioManager.RouteToSFX(flightLoopSource);
        // The loop starts silent and plays only once the drone is Active; UpdateFlightAudio then
        // sets its volume.
        flightLoopSource.clip = flightLoopSound;
        flightLoopSource.loop = true;
        flightLoopSource.spatialBlend = 1f;
        flightLoopSource.minDistance = 1.5f;
        flightLoopSource.maxDistance = 15f;
        flightLoopSource.volume = 0f;
        flightLoopSource.playOnAwake = false;
    }

    private void Update()
    {
        // Dormant drones do nothing but watch for the player.
        if (currentState == DroneState.ShutDown)
        {
            CheckPlayerDetection();
            return;
        }

        // WakingUp and Destroyed drones get no steering, audio or rotation updates.
        if (currentState != DroneState.Active)
            return;

        if (!isLunging)
        {
            Vector3 desiredDirection = Vector3.zero;

            // Each term is an acceleration. Walls and area bounds share manager.avoidanceWeight,
            // while arrival uses targetSeekWeight.
            desiredDirection += CalculateFlockingForces();
            desiredDirection += CalculateWallAvoidance() * manager.avoidanceWeight;
            desiredDirection += CalculateBoundsConfinement() * manager.avoidanceWeight;

            if (manager.playerTarget != null)
            {
                if (!isAttacking)
                {
                    Vector3 targetSlotPosition = manager.GetFormationSlot(this);
                    desiredDirection += Arrive(targetSlotPosition) * manager.targetSeekWeight;
                }
                else
                {
                    // While charging an attack, this opposes the current velocity instead of
                    // seeking the slot, so the drone brakes and hovers before lunging.
                    desiredDirection += (-velocity) * 4f;
                }

                // Runs after the direction is chosen, so an attack started this frame only begins
                // braking on the next frame.
                HandleAttackLogic();
            }

            // Euler step, then clamp. The lunge's velocity of 13 is still set when the coroutine
            // ends, so the first steering frame afterwards cuts it back to 4.5 with defaults.
            velocity += desiredDirection * Time.deltaTime;
            velocity = Vector3.ClampMagnitude(velocity, maxSpeed);

            MoveWithCollisionCheck(velocity * Time.deltaTime);
        }

        // Runs even while lunging, so the flight sound follows the lunge speed, capped at full
        // volume.
        UpdateFlightAudio();

        // During the charge the drone turns to face the player; otherwise it faces its direction
        // of travel.
        if (isAttacking && !isLunging && manager.playerTarget != null)
        {
            Vector3 dirToPlayer = (manager.playerTarget.position - transform.position).normalized;
            if (dirToPlayer.sqrMagnitude > 0.01f)
            {
                Quaternion targetRot = Quaternion.LookRotation(dirToPlayer);
                transform.rotation = Quaternion.Slerp(transform.rotation, targetRot, Time.deltaTime * 10f);
            }
        }
        else if (velocity.sqrMagnitude > 0.05f)
        {
            Quaternion targetRotation = Quaternion.LookRotation(velocity.normalized);
            float forwardRatio = Mathf.Clamp01(velocity.magnitude / maxSpeed);
            // Pitches the nose forward by up to tiltAmount degrees in proportion to speed; at half
            // of maxSpeed the tilt is 10° with defaults.
            targetRotation *= Quaternion.Euler(tiltAmount * forwardRatio, 0f, 0f);
            transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, Time.deltaTime * 8f);
        }
    }

    private void MoveWithCollisionCheck(Vector3 displacement)
    {
        float distance = displacement.magnitude;
        // Steps shorter than this are skipped, which also avoids dividing by a near-zero distance
        // below.
        if (distance <= 0.0001f)
            return;

        Vector3 direction = displacement / distance;

        // Depenetración: corrige solapamientos previos antes de validar el sweep.
        if (ownCollider != null)
        {
            // Only colliders on obstacleLayer are gathered, and the drone's own collider is
            // skipped if it is on that layer.
            Collider[] overlaps = Physics.OverlapSphere(transform.position, droneBodyRadius, obstacleLayer, QueryTriggerInteraction.Ignore);
            foreach (Collider other in overlaps)
            {
                if (other == ownCollider)
                    continue;

                if (Physics.ComputePenetration(
                        ownCollider,
                        transform.position,
                        transform.rotation,
                        other,
                        other.transform.position,
                        other.transform.rotation,
                        out Vector3 separationDirection,
                        out float separationDistance))
                {
                    // Pushes out by the penetration depth plus 0.05, so the sweep below starts
                    // clear of the surface.
                    transform.position += separationDirection * (separationDistance + 0.05f);
                    // Only the part of velocity heading into the obstacle is removed; velocity
                    // moving away from it is kept.
                    if (Vector3.Dot(velocity, separationDirection) < 0f)
                        velocity = Vector3.ProjectOnPlane(velocity, separationDirection);
                }
            }
        }

        // The sweep uses 90% of the body radius and looks 0.15 past the step, so a wall just
        // beyond this frame's move already stops the drone.
        if (Physics.SphereCast(transform.position, droneBodyRadius * 0.9f, direction, out RaycastHit hit, distance + 0.15f, obstacleLayer, QueryTriggerInteraction.Ignore))
        {
            // Stops 0.1 short of the hit and turns velocity to run along the surface, so later
            // frames slide along walls instead of sticking to them.
            float safeDistance = Mathf.Max(0f, hit.distance - 0.1f);
            transform.position += direction * safeDistance;
            velocity = Vector3.ProjectOnPlane(velocity, hit.normal);
        }
        else
        {
            transform.position += displacement;
        }

        // Only the ceiling gets a hard limit; CalculateBoundsConfinement handles the other faces
        // as a steering push. With an area top at y 10 and radius 0.65, the centre never rises
        // above 9.35 and any upward velocity is zeroed.
        if (useHardCeilingClamp && manager != null)
        {
            Bounds bounds = manager.AreaBounds;
            Vector3 clampedPosition = transform.position;
            float ceilingLimit = bounds.max.y - droneBodyRadius;

            if (clampedPosition.y > ceilingLimit)
            {
                clampedPosition.y = ceilingLimit;
                transform.position = clampedPosition;

                if (velocity.y > 0f)
                    velocity.y = 0f;
            }
        }
    }

    private void UpdateFlightAudio()
    {
        // Does nothing until WakeUpRoutine has started the loop.
        if (flightLoopSound == null || !flightLoopSource.isPlaying)
            return;

        float normalizedSpeed = Mathf.Clamp01(velocity.magnitude / maxSpeed);
        // With defaults, a hovering drone plays at 0.14 volume and 0.85 pitch, and a drone at
        // maxSpeed at 0.35 and 1.35.
        flightLoopSource.volume = Mathf.Lerp(flightMaxVolume * 0.4f, flightMaxVolume, normalizedSpeed);
        flightLoopSource.pitch = Mathf.Lerp(0.85f, 1.35f, normalizedSpeed);
    }

    private void HandleAttackLogic()
    {
        // The countdown is frozen while an attack runs; AttackRoutine sets a new one when it
        // finishes.
        if (isAttacking)
            return;

        float distToPlayer = Vector3.Distance(transform.position, manager.playerTarget.position);
        // Out of range the timer simply pauses, so time spent far from the player never counts
        // toward an attack.
        if (distToPlayer <= attackRange)
        {
            attackTimer -= Time.deltaTime;
            if (attackTimer <= 0f)
                StartCoroutine(AttackRoutine());
        }
    }

    /// <summary>
    /// Runs in three parts. First a charge of attackChargeTime, during which Update brakes and
    /// faces the player. Then a straight lunge for up to lungeDuration. Last, the timer is reset
    /// and the flags cleared. It checks state and target each frame and gives up if the drone is no
    /// longer Active or the player is gone.
    /// </summary>
    private IEnumerator AttackRoutine()
    {
        isAttacking = true;
        hasHitThisLunge = false;

        if (attackEffortSound != null)
            sfxSource.PlayOneShot(attackEffortSound, sfxVolume);

        float elapsed = 0f;
        while (elapsed < attackChargeTime)
        {
            if (currentState != DroneState.Active || manager.playerTarget == null)
            {
                ResetAttackState();
                yield break;
            }

            elapsed += Time.deltaTime;
            yield return null;
        }

        if (currentState == DroneState.Active && manager.playerTarget != null)
        {
            isLunging = true;
            // The direction is fixed when the lunge starts, so a player who moves during the lunge
            // can dodge it.
            Vector3 lungeDir = (manager.playerTarget.position - transform.position).normalized;
            // 13 with defaults, well above maxSpeed, because Update's clamp does not run while
            // isLunging is true.
            velocity = lungeDir * lungeSpeed;

            float lungeElapsed = 0f;
            while (lungeElapsed < lungeDuration && currentState == DroneState.Active)
            {
                // A wall within 0.5 ahead ends the lunge early, with velocity turned to run along
                // that wall.
                if (Physics.SphereCast(transform.position, droneBodyRadius, lungeDir, out RaycastHit lungeHit, 0.5f, obstacleLayer, QueryTriggerInteraction.Ignore))
                {
                    velocity = Vector3.ProjectOnPlane(velocity, lungeHit.normal);
                    break;
                }

                MoveWithCollisionCheck(velocity * Time.deltaTime);

                if (!hasHitThisLunge && manager.playerTarget != null)
                {
                    float distToPlayer = Vector3.Distance(transform.position, manager.playerTarget.position);
                    if (distToPlayer <= hitRadius)
                    {
                        OnHitPlayer();
                        // After a hit the drone bounces back at 80% of maxSpeed (3.6 with
                        // defaults) and the lunge ends, so one lunge hits at most once.
                        velocity = -lungeDir * (maxSpeed * 0.8f);
                        break;
                    }
                }

                lungeElapsed += Time.deltaTime;
                yield return null;
            }
        }

        attackTimer = Random.Range(minAttackInterval, maxAttackInterval);
        ResetAttackState();
    }

    private void OnHitPlayer()
    {
        // Only marks the hit and plays the sound; the flag stops further hit checks for the rest
        // of this lunge.
        hasHitThisLunge = true;

        if (hitImpactSound != null)
            sfxSource.PlayOneShot(hitImpactSound, sfxVolume);
    }

    private void ResetAttackState()
    {
        isLunging = false;
        isAttacking = false;
    }

    private void CheckPlayerDetection()
    {
        if (manager.playerTarget == null)
            return;

        float distToPlayer = Vector3.Distance(transform.position, manager.playerTarget.position);
        if (distToPlayer <= detectionRadius)
        {
            TriggerWakeUp();
            // Alerts drones within twice neighborRadius (10 with defaults) of this one, so one
            // detection can wake a whole group.
            manager.AlertNearbyDrones(transform.position, neighborRadius * 2f);
        }
    }

    public void TriggerWakeUp()
    {
        // Ignored unless dormant, so repeated alerts from several neighbours are harmless.
        if (currentState != DroneState.ShutDown)
            return;

        StartCoroutine(WakeUpRoutine());
    }

    private IEnumerator WakeUpRoutine()
    {
        currentState = DroneState.WakingUp;
        animator.CrossFade(AnimWakeUp, 0.1f);

        if (wakeUpSound != null)
            sfxSource.PlayOneShot(wakeUpSound, sfxVolume);

        yield return new WaitForSeconds(wakeUpDuration);

        // Checked after the wait, so a drone whose state changed during wake-up is not made
        // Active.
        if (currentState == DroneState.WakingUp)
        {
            currentState = DroneState.Active;
            animator.CrossFade(AnimIdle, 0.2f);

            // Starts in a random direction at up to half of maxSpeed, so drones that wake together
            // do not move as one.
            velocity = Random.insideUnitSphere * (maxSpeed * 0.5f);

            if (flightLoopSound != null)
                flightLoopSource.Play();
        }
    }

    private Vector3 CalculateFlockingForces()
    {
        Vector3 separation = Vector3.zero;
        Vector3 alignment = Vector3.zero;
        Vector3 cohesion = Vector3.zero;
        int neighborCount = 0;

        // Only Active drones count as neighbours, so dormant or waking drones are neither followed
        // nor avoided.
        foreach (DroneBoid other in manager.allDrones)
        {
            if (other == this)
                continue;

            if (other == null)
                continue;

            if (other.currentState != DroneState.Active)
                continue;

            Vector3 diff = transform.position - other.transform.position;
            float dist = diff.magnitude;

            // Drones at almost the same point have no usable direction between them. Instead they
            // get a strong push along a jitter vector built from noiseSeed and time, and different
            // seeds send the two drones different ways.
            if (dist < 0.05f)
            {
                Vector3 randomJitter = new Vector3(
                    Mathf.Sin(noiseSeed + Time.time * 5f),
                    Mathf.Cos(noiseSeed + Time.time * 5f),
                    Mathf.Sin(noiseSeed * 2f)
                ).normalized;

                separation += randomJitter * (maxSteerForce * 3f);
                cohesion += other.transform.position;
                neighborCount++;
            }
            else if (dist < neighborRadius)
            {
                alignment += other.velocity;
                cohesion += other.transform.position;
                neighborCount++;

                if (dist < separationRadius)
                {
                    // Falls off with the square of closeness. At 1.4 within a 2.8 radius, the
                    // ratio is 0.5 and the weight 0.75, so the push is 6 before separationWeight,
                    // with maxSteerForce 8.
                    float strengthRatio = 1f - (dist / separationRadius);
                    float separationWeight = Mathf.Pow(strengthRatio, 2f) * 3f;
                    separation += (diff / dist) * (separationWeight * maxSteerForce);
                }
            }
        }

        // Perlin values are shifted to centre on zero, giving a small wander of at most 0.6 per
        // axis in x and y only.
        Vector3 turbulence = new Vector3(
            Mathf.PerlinNoise(Time.time * 0.8f, noiseSeed) - 0.5f,
            Mathf.PerlinNoise(noiseSeed, Time.time * 0.8f) - 0.5f,
            0f
        ) * 1.2f;

        // A drone with no neighbours just drifts with turbulence.
        if (neighborCount == 0)
            return turbulence;

        // Alignment steers toward the neighbours' average velocity direction, and cohesion toward
        // their centre. Each goes through SteerTowards as a full-speed desired velocity.
        alignment = SteerTowards(alignment / neighborCount) * manager.alignmentWeight;
        cohesion = SteerTowards((cohesion / neighborCount) - transform.position) * manager.cohesionWeight;
        separation *= manager.separationWeight;

        return separation + alignment + cohesion + turbulence;
    }

    private Vector3 Arrive(Vector3 target)
    {
        Vector3 toTarget = target - transform.position;
        float dist = toTarget.magnitude;
        if (dist < 0.05f)
            return Vector3.zero;

        // At 1.25 from the slot, with arriveSlowRadius 2.5 and maxSpeed 4.5, the desired speed is
        // 2.25. The result is the change needed from the current velocity, capped at
        // maxSteerForce.
        float slowSpeed = dist < arriveSlowRadius ? maxSpeed * (dist / arriveSlowRadius) : maxSpeed;
        return Vector3.ClampMagnitude(((toTarget / dist) * slowSpeed) - velocity, maxSteerForce);
    }

    private Vector3 CalculateWallAvoidance()
    {
        Vector3 avoidance = Vector3.zero;
        // The six world axes plus the drone's current facing are probed.
        Vector3[] directions = { Vector3.up, Vector3.down, Vector3.left, Vector3.right, Vector3.forward, Vector3.back, transform.forward };

        foreach (Vector3 dir in directions)
        {
            if (Physics.Raycast(transform.position, dir, out RaycastHit hit, wallCheckDistance, obstacleLayer, QueryTriggerInteraction.Ignore))
            {
                // The push grows with the square of nearness. A wall at 1.1 of a 2.2 check
                // distance gives 0.25, which is 2 units along its normal with maxSteerForce 8.
                float pushStrength = Mathf.Pow(1f - (hit.distance / wallCheckDistance), 2f);
                avoidance += hit.normal * (pushStrength * maxSteerForce);
            }
        }

        return avoidance;
    }

    private Vector3 CalculateBoundsConfinement()
    {
        Bounds bounds = manager.AreaBounds;
        float margin = manager.wallMargin;

        Vector3 corrective = Vector3.zero;
        Vector3 pos = transform.position;

        // Each axis is checked on its own. Within wallMargin of a face, the drone gets the full
        // maxSteerForce pushing inward, with no falloff.
        if (pos.x < bounds.min.x + margin)
            corrective.x = maxSteerForce;
        else if (pos.x > bounds.max.x - margin)
            corrective.x = -maxSteerForce;

        if (pos.y < bounds.min.y + margin)
            corrective.y = maxSteerForce;
        else if (pos.y > bounds.max.y - margin)
            corrective.y = -maxSteerForce;

        if (pos.z < bounds.min.z + margin)
            corrective.z = maxSteerForce;
        else if (pos.z > bounds.max.z - margin)
            corrective.z = -maxSteerForce;

        return corrective;
    }

    private Vector3 SteerTowards(Vector3 desiredDirection)
    {
        // Near-zero input gives no steering instead of normalising a vector with no direction.
        if (desiredDirection.sqrMagnitude < 0.001f)
            return Vector3.zero;

        // The steering is the desired velocity at maxSpeed minus the current velocity, capped at
        // maxSteerForce.
        return Vector3.ClampMagnitude(desiredDirection.normalized * maxSpeed - velocity, maxSteerForce);
    }

    public void DestroyDrone()
    {
        // Repeated calls do nothing once the drone is wrecked.
        if (currentState == DroneState.Destroyed)
            return;

        currentState = DroneState.Destroyed;
        // Stops the wake-up and attack coroutines, so neither can move the drone or change its
        // state afterwards.
        StopAllCoroutines();
        ResetAttackState();
        // The Destroyed state set above already keeps this drone out of other drones' flocking.
        manager.UnregisterDrone(this);
        animator.CrossFade(AnimDestroyed, 0.1f);

        if (flightLoopSource != null)
            flightLoopSource.Stop();

        // The body is handed back to physics so the wreck falls, carried by half its last velocity
        // and a random spin.
        rb.isKinematic = false;
        rb.useGravity = true;
        rb.AddForce(velocity * 0.5f, ForceMode.Impulse);
        rb.AddTorque(Random.insideUnitSphere * 3f, ForceMode.Impulse);

        // The wreck is removed five seconds later.
        Destroy(gameObject, 5f);
    }
}
