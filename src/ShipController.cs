/*
 * Reads WASD from the Input System keyboard each frame into a direction of length at most 1 and
 * tells PlayerFuel whether the ship is thrusting. It also switches between the thrust and idle
 * particle sets and crossfades three looping engine sounds. FixedUpdate steps the velocity toward
 * input × maxSpeed, scaled by the fuel and ShipScaler multipliers, adds a constant downward glide,
 * writes the result straight to the Rigidbody and eases a pitch and roll tilt. Once PlayerHealth
 * reports death, input is cleared, thrust is off, the idle particles are selected and every loop
 * is muted each frame.
 */
using UnityEngine;

/// <summary>
/// Controlador del movimiento de la nave estelar en 2.5D.
/// Permite volar con las teclas WASD. Se detiene con elegancia al soltar las teclas.
/// Cuenta con mezcla de idle y bucles gráficos y audiovisuales sin silencios.
/// </summary>
public class ShipController : MonoBehaviour
{
    /// <summary>
    /// While true, FixedUpdate leaves both velocity and tilt untouched.
    /// </summary>
    public bool isDashing;

    [Header("Movimiento Físico Arcade")]
    [SerializeField] private float maxSpeed = 14f;
    [SerializeField] private float acceleration = 25f;
    [SerializeField] private float deceleration = 15f;
    /// <summary>
    /// Added to y on every physics step after smoothing, so with no input the ship sinks at a
    /// steady 1.5 units per second without building up speed.
    /// </summary>
    [SerializeField] private float glideGravity = -1.5f;

    [Header("Efecto de Inclinación Visual (3D Tilt)")]
    [SerializeField] private float pitchAngle = 18f;
    [SerializeField] private float rollAngle = 15f;
    [SerializeField] private float tiltSpeed = 8f;

    [Header("Partículas de Propulsión Mutuamente Excluyentes")]
    [SerializeField] public ParticleSystem[] movingParticles;
    [SerializeField] public ParticleSystem[] idleParticles;

    [Header("Audio Fijos y Loops")]
    [SerializeField] private AudioClip idleClip;
    [SerializeField] private AudioClip horizontalClip;
    [SerializeField] private AudioClip verticalClip;
    
    [Tooltip("Volumen de la cabina cuando no hay ninguna tecla pulsada (encendida suave).")]
    [SerializeField] private float maxIdleVolume = 0.5f;
    
    [Tooltip("Volumen base de las sirenas de vuelo impulsado.")]
    [SerializeField] private float maxMoveVolume = 0.8f;
    
    [Tooltip("Velocidad de fundido cruzado matemático.")]
    [SerializeField] private float audioFadeSpeed = 5f;
    
    [Tooltip("Fluctuación de tono orgánica ligada a las vibraciones del motor.")]
    [SerializeField] private float pitchFluctuation = 0.04f;
    [SerializeField] private float pitchFluctuationSpeed = 2.5f;

    private Rigidbody rb;
    private Vector3 moveInput;
    private Vector3 currentVelocity;
    private Quaternion initialRotation;

    // Fuentes de audio asíncronas dedicadas
    private AudioSource idleSource;
    private AudioSource horizontalSource;
    private AudioSource verticalSource;

    private PlayerFuel playerFuel;
    private PlayerHealth playerHealth;
    private ShipScaler shipScaler;

    private void Start()
    {
        rb = GetComponent<Rigidbody>();
        // Built-in gravity is off because glideGravity stands in for it, and rotation is frozen so
        // physics does not fight the tilt applied to the transform.
        rb.useGravity = false;
        rb.freezeRotation = true;
        rb.interpolation = RigidbodyInterpolation.Interpolate;

        // Tilt angles are applied relative to this starting rotation.
        initialRotation = transform.localRotation;
        playerFuel = GetComponent<PlayerFuel>();
        playerHealth = GetComponent<PlayerHealth>();
        shipScaler = GetComponent<ShipScaler>();

        // Inicializar las fuentes de audio en bucle y el estado de las partículas
        SetupAudioSources();
        UpdateParticleStates(false);
    }

    private void Update()
    {
        if (playerHealth != null && playerHealth.IsDead)
        {
            // Clearing input also makes FixedUpdate slow the ship toward rest, leaving only the
            // glide.
            moveInput = Vector3.zero;
            playerFuel?.SetThrusting(false);
            UpdateParticleStates(false);
            // Only the volumes are zeroed, and the sources keep looping.
            SilenceAllAudio();
            return;
        }

        var keyboard = UnityEngine.InputSystem.Keyboard.current;
        // Without a keyboard, moveInput keeps its last value.
        if (keyboard != null)
        {
            // Registramos desplazamiento puro WASD
            float horizontal = (keyboard.dKey.isPressed ? 1f : 0f) - (keyboard.aKey.isPressed ? 1f : 0f);
            float vertical = (keyboard.wKey.isPressed ? 1f : 0f) - (keyboard.sKey.isPressed ? 1f : 0f);

            moveInput = new Vector3(horizontal, vertical, 0f);
            // A diagonal (1,1) of length 1.414 becomes (0.707,0.707), so moving diagonally is no
            // faster than moving straight.
            if (moveInput.magnitude > 1f) moveInput.Normalize();
        }

        bool isMoving = moveInput.sqrMagnitude > 0.01f;
        playerFuel?.SetThrusting(isMoving);
        
        UpdateParticleStates(isMoving);
        UpdateAudioSeamless();
    }

    private void FixedUpdate()
    {
        if (isDashing) return;

        float fuelMultiplier = playerFuel != null ? playerFuel.SpeedMultiplier : 1f;
        float scalerMultiplier = shipScaler != null ? shipScaler.SpeedMultiplier : 1f;
        // Example: with an empty tank and no ShipScaler, the top speed is 14 × 0.2 × 1 = 2.8.
        float finalMaxSpeed = maxSpeed * fuelMultiplier * scalerMultiplier;

        Vector3 targetVelocity = moveInput * finalMaxSpeed;
        float currentAccel = moveInput.magnitude > 0f ? acceleration : deceleration;
        // Velocity changes by at most accel × step: at 25 and a 0.02 s step that is 0.5 per step,
        // so going from 0 to 14 takes 28 steps, about 0.56 s.
        currentVelocity = Vector3.MoveTowards(currentVelocity, targetVelocity, currentAccel * Time.fixedDeltaTime);

        Vector3 finalVelocity = currentVelocity;
        // The glide is added to a copy, so currentVelocity never builds it up over time.
        finalVelocity.y += glideGravity;
        rb.linearVelocity = finalVelocity;

        ApplyTiltEffect();
    }

    private void ApplyTiltEffect()
    {
        // W pitches the ship by +18° around X and D rolls it by -15° around Z, relative to
        // initialRotation.
        float pitchTarget = moveInput.y * pitchAngle;
        float rollTarget = -moveInput.x * rollAngle;
        Quaternion targetRot = initialRotation * Quaternion.Euler(pitchTarget, 0f, rollTarget);
        // Each step covers a fixed share of the remaining angle, about 0.16 at tiltSpeed 8 with a
        // 0.02 s step, so the tilt eases in and out.
        transform.localRotation = Quaternion.Slerp(transform.localRotation, targetRot, Time.fixedDeltaTime * tiltSpeed);
    }

    /// <summary>
    /// Mantiene la exclusión mutua simple: un sistema se activa solo cuando el otro se apaga.
    /// </summary>
    private void UpdateParticleStates(bool isMoving)
    {
        ToggleParticleArray(movingParticles, isMoving);
        ToggleParticleArray(idleParticles, !isMoving);
    }

    private void ToggleParticleArray(ParticleSystem[] particlesArray, bool shouldEmit)
    {
        if (particlesArray == null) return;

        foreach (var ps in particlesArray)
        {
            if (ps == null) continue;

            var emission = ps.emission;
            if (shouldEmit)
            {
                emission.enabled = true;
                // Play is called only when the system is stopped, so running systems are not
                // restarted. Turning emission off lets particles already emitted live out their
                // lifetimes.
                if (!ps.isPlaying) ps.Play();
            }
            else
            {
                emission.enabled = false;
            }
        }
    }

    // --------------------------------------------------------
    // SISTEMA MULTI-BUCLE (SEAMLESS CROSSFADING)
    // --------------------------------------------------------

    private void SetupAudioSources()
    {
        // The loops start at different points in their clips, so the three do not begin in step.
        idleSource = CreateLoopSource(idleClip, 0.1f);
        horizontalSource = CreateLoopSource(horizontalClip, 0.4f);
        verticalSource = CreateLoopSource(verticalClip, 0.7f);
    }

    private AudioSource CreateLoopSource(AudioClip clip, float startOffsetRatio)
    {
        // A missing clip gives a null source, which ApplySourceUpdates and SilenceAllAudio skip.
        if (clip == null) return null;

        AudioSource source = gameObject.AddComponent<AudioSource>();
        AudioManager.RouteToSFX(source);
        source.clip = clip;
        source.loop = true;
        source.playOnAwake = false;
        source.spatialBlend = 0f; // Sonido 2D global puro
        source.volume = 0f;       // Arrancan silenciados para ser mezclados

        // Desplazamos el tiempo temporal inicial del loop para evitar pops en el disparo simultáneo
        source.time = clip.length * startOffsetRatio;
        // Example: a 2 s clip with ratio 0.4 starts playing at 0.8 s.
        source.Play();

        return source;
    }

    private void UpdateAudioSeamless()
    {
        bool isMovingX = Mathf.Abs(moveInput.x) > 0.01f;
        bool isMovingY = Mathf.Abs(moveInput.y) > 0.01f;
        bool isAnyMovement = isMovingX || isMovingY;

        // Vibración fina procedimental independiente de los motores
        float globalPitchFluctuation = (Mathf.PerlinNoise(Time.time * pitchFluctuationSpeed, 0) - 0.5f) * 2f * pitchFluctuation;

        // --- LÓGICA DE MEZCLA CRUZADA MATEMÁTICA ---
        float targetIdleVolume = isAnyMovement ? (maxIdleVolume * 0.35f) : maxIdleVolume;

        // While any key is held the idle loop drops to 35% of maxIdleVolume, 0.175 by default, and
        // each directional loop sounds only for its own axis, so a diagonal plays both.
        float targetHorVolume = isMovingX ? maxMoveVolume : 0f;
        float targetVertVolume = isMovingY ? maxMoveVolume : 0f;

        // The noise term stays roughly within ±pitchFluctuation (±0.04 by default). The idle loop
        // gets half of it around 1, and the horizontal and vertical loops center on 1.05 and 0.98.
        ApplySourceUpdates(idleSource, targetIdleVolume, 1f + (globalPitchFluctuation * 0.5f));
        ApplySourceUpdates(horizontalSource, targetHorVolume, 1.05f + globalPitchFluctuation);
        ApplySourceUpdates(verticalSource, targetVertVolume, 0.98f + globalPitchFluctuation);
    }

    private void ApplySourceUpdates(AudioSource source, float targetVol, float targetPitch)
    {
        if (source == null) return;

        // Interpolaciones lineales suavizadas rápidas para evitar recortes analógicos (clipping)
        source.volume = Mathf.Lerp(source.volume, targetVol, audioFadeSpeed * Time.deltaTime);
        // Each frame closes a fixed share of the gap: at 60 fps, audioFadeSpeed 5 moves the volume
        // about 8% of the way and the pitch factor 4 moves the pitch about 7%, so the approach
        // depends on frame rate.
        source.pitch = Mathf.Lerp(source.pitch, targetPitch, 4f * Time.deltaTime);
    }

    private void SilenceAllAudio()
    {
        if (idleSource != null) idleSource.volume = 0f;
        if (horizontalSource != null) horizontalSource.volume = 0f;
        if (verticalSource != null) verticalSource.volume = 0f;
    }
}
