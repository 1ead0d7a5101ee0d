/*
 * Turns a two-axis turret toward a ballistic intercept of a moving target and fires missile bursts
 * once it is on aim. Each Update reads the target's aim point and its velocity from a
 * TargetMotionTracker, asks BallisticPredictor for a solution from the launch origin, and eases
 * yaw and pitch toward that solution at capped speeds, setting HasSolution and IsAligned. A
 * coroutine started in OnEnable polls those flags and, when firing is allowed, runs bursts that
 * solve again for each fire point, using the aim data cached by Update. Gizmos draw range circles,
 * the ideal trajectory and the trajectory the barrel currently points along.
 */
using System.Collections;
using UnityEngine;

/// =====================================================================
// MISSILE LAUNCHER — Artillería balística inteligente
// Jerarquía: Stand (eje Y) -> Arm (eje X) -> Launcher -> FirePoint(s)
// =====================================================================
public class MissileLauncher : MonoBehaviour
{
    // ---------------------------------------------------------------
    // INSPECTOR
    // ---------------------------------------------------------------
    [Header("Jerarquía de articulaciones")]
    [Tooltip("Estructura del trípode y torreta (rota en Y = yaw)")]
    [SerializeField] private Transform standArm;
    [Tooltip("Plataforma que sostiene el cañón (rota en X = pitch)")]
    [SerializeField] private Transform rocketLauncher;
    [Tooltip("Puntos de salida de los misiles. Vacío = usa el Launcher.")]
    [SerializeField] private Transform[] firePoints;

    [Header("Objetivo")]
    [SerializeField] private Transform target;
    [Tooltip("Offset respecto al pivote del objetivo (ej. apuntar al torso: +1.2 en Y)")]
    [SerializeField] private Vector3 targetAimOffset = Vector3.zero;

    [Header("Misil y física")]
    [SerializeField] private BallisticMissile missilePrefab;
    [SerializeField] private BallisticSettings settings = new BallisticSettings();

    [Header("Tracking de los brazos")]
    [Tooltip("Velocidad máxima de giro del stand (grados/segundo)")]
    [SerializeField] private float yawSpeed = 90f;
    [Tooltip("Velocidad máxima de elevación del cañón (grados/segundo)")]
    [SerializeField] private float pitchSpeed = 60f;
    /// <summary>
    /// Tolerance in degrees, applied separately to yaw and to pitch when deciding IsAligned.
    /// </summary>
    [SerializeField] private float alignTolerance = 2f;
    [Tooltip("Ángulo de reposo del cañón cuando no hay solución balística (grados)")]
    [SerializeField] private float idlePitch = 20f;

    [Header("Fuego")]
    [SerializeField] private bool fireEnabled = true;
    [Tooltip("Espera antes de disparar por primera vez")]
    [SerializeField] private float initialDelay = 1.0f;
    /// <summary>
    /// Each shot takes the next fire point in turn, wrapping back to the first.
    /// </summary>
    [SerializeField] private int shotsPerBurst = 4;
    [SerializeField] private float delayBetweenShots = 0.3f;
    [Tooltip("Pausa entre ráfagas")]
    [SerializeField] private float burstCooldown = 4f;
    [Tooltip("Máximo tiempo de espera para estar alineado antes de disparar cada misil")]
    [SerializeField] private float alignTimeout = 2f;

    [Header("Efectos de lanzamiento")]
    [SerializeField] private GameObject muzzleFlashPrefab;
    [SerializeField] private AudioClip launchClip;
    [SerializeField] private float launchVolume = 0.9f;

    [Header("Debug")]
    [SerializeField] private bool drawGizmos = true;
    [SerializeField] private int trajectorySteps = 40;

    // ---------------------------------------------------------------
    // ESTADO PÚBLICO
    // ---------------------------------------------------------------
    public bool HasSolution { get; private set; }
    /// <summary>
    /// Only Update writes this flag; FireLoop and FireBurst only read it.
    /// </summary>
    public bool IsAligned { get; private set; }
    public BallisticSolution Solution => solution;
    public BallisticSettings Settings => settings;

    /// <summary>
    /// Firing stops as soon as the target's health reports dead. A null targetHealth means no
    /// PlayerHealth was found, and the target is then treated as alive.
    /// </summary>
    private bool CanFire =>
        fireEnabled &&
        target != null &&
        missilePrefab != null &&
        (targetHealth == null || !targetHealth.IsDead);

    // ---------------------------------------------------------------
    // ESTADO INTERNO
    // ---------------------------------------------------------------
    private BallisticSolution solution;
    private TargetMotionTracker tracker;
    private PlayerHealth targetHealth;
    private AudioSource audioSource;
    /// <summary>
    /// The coroutine handle is kept so OnDisable can stop the loop.
    /// </summary>
    private Coroutine fireRoutine;

    /// <summary>
    /// Rest rotations captured in Awake; yaw and pitch are always applied on top of them.
    /// </summary>
    private Quaternion armInitRot;
    private Quaternion launcherInitRot;
    private float currentYaw;
    private float currentPitch;

    /// <summary>
    /// Aim point and velocity from the latest Update. FireMissile and the gizmos reuse them rather
    /// than sampling the target again.
    /// </summary>
    private Vector3 lastAimPos;
    private Vector3 lastTargetVel;

    // ---------------------------------------------------------------
    // CICLO DE VIDA
    // ---------------------------------------------------------------
    private void Awake()
    {
        // Both joints must be assigned, since this method and Update use them without checks.
        armInitRot = standArm.localRotation;
        launcherInitRot = rocketLauncher.localRotation;
        // The barrel starts at its rest angle, while currentYaw starts at 0.
        currentPitch = idlePitch;

        audioSource = gameObject.AddComponent<AudioSource>();
        AudioManager.RouteToSFX(audioSource);
        audioSource.playOnAwake = false;
        audioSource.spatialBlend = 1f;
        audioSource.minDistance = 10f;
        audioSource.maxDistance = 150f;
        audioSource.rolloffMode = AudioRolloffMode.Linear;

        if (target != null)
        {
            // An existing tracker is reused, otherwise one is added, so a target assigned before
            // Awake always has a velocity estimate.
            tracker = target.GetComponent<TargetMotionTracker>();
            if (tracker == null)
                tracker = target.gameObject.AddComponent<TargetMotionTracker>();
            // The search goes up through the parents, so the target can be a child transform such
            // as a torso.
            targetHealth = target.GetComponentInParent<PlayerHealth>();
        }

        if (missilePrefab == null)
            Debug.LogWarning("[MissileLauncher] Falta asignar missilePrefab: solo apuntará, no disparará.", this);
    }

    private void OnEnable()
    {
        // Re-enabling the component starts a fresh loop, which waits through initialDelay again.
        fireRoutine = StartCoroutine(FireLoop());
    }

    private void OnDisable()
    {
        if (fireRoutine != null) StopCoroutine(fireRoutine);
    }

    private void Update()
    {
        // With no target both flags are cleared so the fire loop idles, and the arms stay where
        // they were.
        if (target == null)
        {
            HasSolution = false;
            IsAligned = false;
            return;
        }

        // The origin is the centroid of the fire points, so this solution stands for the launcher
        // as a whole.
        Vector3 origin = GetLaunchOrigin();
        lastAimPos = target.position + targetAimOffset;
        lastTargetVel = tracker != null ? tracker.Velocity : Vector3.zero;

        solution = BallisticPredictor.SolveIntercept(origin, lastAimPos, lastTargetVel, settings);
        HasSolution = solution.valid;

        // When there is no solution, yaw holds its current heading and pitch drifts back to
        // idlePitch.
        float desiredYaw = currentYaw;
        float desiredPitch = idlePitch;

        if (HasSolution)
        {
            // La solución balística viene en coordenadas mundo; convertirlas al espacio
            // local del mecanismo para orientar los brazos de forma independiente.
            Vector3 localDir = transform.InverseTransformDirection(solution.launchDirection);
            // Yaw is measured around local Y: the direction (1, 0, 1) gives 45°, and (0, 0, -1)
            // gives 180°.
            desiredYaw = Mathf.Atan2(localDir.x, localDir.z) * Mathf.Rad2Deg;
            Vector3 horizontal = new Vector3(localDir.x, 0f, localDir.z);
            // Pitch is the elevation above the horizontal: the direction (0, 1, 1) gives 45°.
            desiredPitch = Mathf.Atan2(localDir.y, horizontal.magnitude) * Mathf.Rad2Deg;
        }

        // MoveTowardsAngle takes the shortest way across the ±180° wrap. At 90°/s with a 0.02 s
        // frame, yaw moves at most 1.8° per frame. Pitch uses plain MoveTowards because elevation
        // stays within ±90°.
        currentYaw = Mathf.MoveTowardsAngle(currentYaw, desiredYaw, yawSpeed * Time.deltaTime);
        currentPitch = Mathf.MoveTowards(currentPitch, desiredPitch, pitchSpeed * Time.deltaTime);

        standArm.localRotation = armInitRot * Quaternion.Euler(0f, currentYaw, 0f);
        // The X angle is negated because a positive X rotation in Unity tips the forward axis
        // downward; this way, a larger pitch raises the barrel.
        rocketLauncher.localRotation = launcherInitRot * Quaternion.Euler(-currentPitch, 0f, 0f);

        // Alignment is checked against this frame's desired angles, so a target moving faster than
        // the arms can turn keeps IsAligned false.
        IsAligned = HasSolution &&
                    Mathf.Abs(Mathf.DeltaAngle(currentYaw, desiredYaw)) <= alignTolerance &&
                    Mathf.Abs(currentPitch - desiredPitch) <= alignTolerance;
    }

    // ---------------------------------------------------------------
    // PUNTO DE ORIGEN DEL DISPARO
    // ---------------------------------------------------------------
    public Vector3 GetLaunchOrigin()
    {
        if (firePoints == null || firePoints.Length == 0)
            return rocketLauncher.position;

        // Only non-null fire points are averaged: points at (1, 2, 0) and (-1, 2, 0) give (0, 2,
        // 0). If all of them are null, the launcher's own position is used.
        Vector3 centroid = Vector3.zero;
        int count = 0;
        foreach (Transform fp in firePoints)
        {
            if (fp == null) continue;
            centroid += fp.position;
            count++;
        }
        return count > 0 ? centroid / count : rocketLauncher.position;
    }

    // ---------------------------------------------------------------
    // FUEGO
    // ---------------------------------------------------------------
    private IEnumerator FireLoop()
    {
        yield return new WaitForSeconds(initialDelay);

        // The loop checks every frame. The cooldown starts when a burst ends, including a burst
        // that was cut short.
        while (true)
        {
            if (CanFire && HasSolution && IsAligned)
            {
                yield return FireBurst();
                yield return new WaitForSeconds(burstCooldown);
            }
            else
            {
                yield return null;
            }
        }
    }

    private IEnumerator FireBurst()
    {
        // With no fire points assigned, the launcher itself is the fire point, as GetLaunchOrigin
        // assumes.
        Transform[] points = (firePoints == null || firePoints.Length == 0) ? new[] { rocketLauncher } : firePoints;

        for (int i = 0; i < shotsPerBurst; i++)
        {
            // Esperar a estar realmente alineado (interrumpir si desaparece el objetivo
            // o se cancela el disparo)
            float waited = 0f;
            // Each shot waits up to alignTimeout to become aligned, and the whole burst is dropped
            // as soon as CanFire turns false.
            while ((!HasSolution || !IsAligned) && waited < alignTimeout)
            {
                if (!CanFire) yield break;
                waited += Time.deltaTime;
                yield return null;
            }
            // If the turret is still not aligned after the timeout, the rest of the burst is
            // dropped and FireLoop moves on to its cooldown.
            if (!CanFire || !HasSolution || !IsAligned) yield break;

            // The fire points are used in rotation: 4 shots over 2 points fire from 0, 1, 0, 1.
            FireMissile(points[i % points.Length]);

            // There is no wait after the last shot, so the cooldown starts right away.
            if (i < shotsPerBurst - 1)
                yield return new WaitForSeconds(delayBetweenShots);
        }
    }

    private void FireMissile(Transform firePoint)
    {
        if (firePoint == null) return;

        // Se recalcula desde el firePoint concreto: cada tubo de salida apunta
        // a su propia solución balística, aunque el brazo rote como bloque.
        BallisticSolution shotSolution = BallisticPredictor.SolveIntercept(
            firePoint.position, lastAimPos, lastTargetVel, settings);

        // When this fire point has no valid solution, the shot is skipped but still counts toward
        // the burst.
        if (!shotSolution.valid) return;

        // El misil nace alineado con el vector balístico.
        BallisticMissile missile = Instantiate(
            missilePrefab,
            firePoint.position,
            Quaternion.LookRotation(shotSolution.launchDirection));
        // The missile receives the same gravity value the solution was computed with, along with
        // this launcher's transform.
        missile.Initialize(shotSolution.initialVelocity, settings.Gravity, transform);

        if (muzzleFlashPrefab != null)
        {
            GameObject flash = Instantiate(muzzleFlashPrefab, firePoint.position,
                                           Quaternion.LookRotation(shotSolution.launchDirection));
            Destroy(flash, 3f);
        }
        else
        {
            MissileFX.SpawnMuzzle(firePoint.position, shotSolution.launchDirection);
        }

        if (launchClip != null)
        {
            // The pitch is randomised on the shared source before each one-shot so consecutive
            // launches sound different.
            audioSource.pitch = Random.Range(0.95f, 1.08f);
            audioSource.PlayOneShot(launchClip, launchVolume);
        }
    }

    // ---------------------------------------------------------------
    // GIZMOS — diagnóstico visual de la balística
    // ---------------------------------------------------------------
    private void OnDrawGizmos()
    {
        // Drawing happens only in play mode, because lastAimPos and the solution are filled in by
        // Update.
        if (!drawGizmos || !Application.isPlaying || target == null) return;

        Vector3 origin = GetLaunchOrigin();
        float g = settings.Gravity;

        // Punto de apunte
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(lastAimPos, 0.5f);

        // Alcance balístico real estimado para la altura actual
        float dy = lastAimPos.y - origin.y;
        // The circles are centered on the launcher but drawn at the aim point's height.
        Vector3 flat = new Vector3(origin.x, lastAimPos.y, origin.z);

        Gizmos.color = new Color(1f, 0.5f, 0f, 0.8f);
        DrawCircle(flat, BallisticPredictor.MaxRange(settings.maxSpeed, g, dy));

        Gizmos.color = new Color(1f, 0f, 0f, 0.5f);
        DrawCircle(flat, settings.minHorizontalRange);

        if (!HasSolution) return;

        // Punto de intercepción
        Gizmos.color = Color.red;
        Gizmos.DrawSphere(solution.aimPoint, 0.4f);
        Gizmos.DrawLine(lastAimPos, solution.aimPoint);

        // Trayectoria balística teórica
        Gizmos.color = Color.green;
        DrawTrajectory(origin, solution.initialVelocity, g, solution.flightTime);

        // Trayectoria efectiva desde cada firePoint
        Gizmos.color = Color.cyan;
        // The cyan paths use the barrel's current forward direction at the solution speed, so
        // their gap from the green path shows the remaining aiming error.
        Vector3 muzzleVel = rocketLauncher.forward * solution.speed;
        if (firePoints != null && firePoints.Length > 0)
        {
            foreach (Transform fp in firePoints)
            {
                if (fp == null) continue;
                DrawTrajectory(fp.position, muzzleVel, g, solution.flightTime);
            }
        }
        else
        {
            DrawTrajectory(origin, muzzleVel, g, solution.flightTime);
        }
    }

    private void DrawTrajectory(Vector3 origin, Vector3 v0, float g, float duration)
    {
        Vector3 prev = origin;
        // Samples run from duration/steps up to the full duration; 40 steps over 2 s gives one
        // segment every 0.05 s.
        for (int i = 1; i <= trajectorySteps; i++)
        {
            float t = duration * i / trajectorySteps;
            Vector3 pos = BallisticPredictor.PositionAt(origin, v0, g, t);
            Gizmos.DrawLine(prev, pos);
            prev = pos;
        }
    }

    private void DrawCircle(Vector3 center, float radius, int segments = 64)
    {
        // A zero or tiny radius draws nothing.
        if (radius <= 0.01f) return;
        Vector3 prev = center + new Vector3(radius, 0f, 0f);
        for (int i = 1; i <= segments; i++)
        {
            float a = i * Mathf.PI * 2f / segments;
            Vector3 p = center + new Vector3(Mathf.Cos(a) * radius, 0f, Mathf.Sin(a) * radius);
            Gizmos.DrawLine(prev, p);
            prev = p;
        }
    }
}
