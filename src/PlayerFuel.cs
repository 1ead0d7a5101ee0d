/*
 * Tracks a fuel tank that burns while the ship is thrusting. Once the tank empties, it drains
 * health from the required PlayerHealth and cuts the ship's speed, and while fuel sits below a
 * warning fraction it plays a beep that gets faster and higher as fuel falls. Each frame Update
 * burns fuel, applies the health drain, updates the low-fuel state and then drives the beeps, in
 * that order. ShipController reports thrust through SetThrusting and reads SpeedMultiplier, and
 * AddFuel is the only way to refill and clear the empty state. The alarm is silenced on death, on
 * disable and whenever fuel climbs back above the threshold.
 */
using System;
using UnityEngine;

/// <summary>
/// Gestiona el combustible consumible mientras el jugador impulsa la nave (ShipController).
/// Expone eventos para que la UI reaccione a cambios, bajos niveles y agotamiento.
/// Incluye emisión de pitidos de peligro secuenciales progresivos por debajo del umbral de aviso.
/// </summary>
[RequireComponent(typeof(PlayerHealth))]
public class PlayerFuel : MonoBehaviour
{
    [Header("Fuel Settings")]
    [SerializeField] private float maxFuel = 100f;
    [SerializeField] private float startFuel = 100f;
    [SerializeField] private float burnRate = 8f;
    [SerializeField] private float idleBurnRate = 0f;

    [Header("Penalties")]
    [SerializeField] private float fuelDamageRate = 5f;
    [SerializeField] private float emptyFuelSpeedMultiplier = 0.2f;

    [Header("Warning Settings")]
    [SerializeField] private float warningThreshold = 0.25f;

    [Header("Alarm Audio Settings")]
    [SerializeField] private AudioClip lowFuelAlarmClip;
    [SerializeField] private AudioSource alarmAudioSource;

    /// <summary>Tiempo máximo entre pitidos cuando el combustible es igual al umbral de emergencia (25%).</summary>
    [SerializeField] private float maxBeepInterval = 1.2f;

    /// <summary>Tiempo mínimo entre pitidos cuando el combustible tiende a cero.</summary>
    [SerializeField] private float minBeepInterval = 0.25f;

    /// <summary>Tono de reproducción base del pitido de alarma.</summary>
    [SerializeField] private float baseAlarmPitch = 1f;

    /// <summary>Tono máximo de reproducción del pitido al estar agotado (0%).</summary>
    [SerializeField] private float maxAlarmPitch = 1.35f;

    /// <summary>
    /// Starts at startFuel clamped to 0..maxFuel and stays in that range, because burning floors at
    /// 0 and AddFuel caps at maxFuel.
    /// </summary>
    public float CurrentFuel { get; private set; }
    public float MaxFuel => maxFuel;
    public bool IsDepleted { get; private set; }
    public bool IsThrusting { get; private set; }
    /// <summary>
    /// ShipController multiplies its top speed by this, so with the defaults an empty tank turns 14
    /// into 2.8.
    /// </summary>
    public float SpeedMultiplier => IsDepleted ? emptyFuelSpeedMultiplier : 1f;

    public event Action<float, float> OnFuelChanged;
    public event Action OnFuelDepleted;
    public event Action OnFuelRestored;
    /// <summary>
    /// Raised only when the low state flips: true on entering the low range and false on leaving
    /// it.
    /// </summary>
    public event Action<bool> OnLowFuelWarning;

    private PlayerHealth playerHealth;
    /// <summary>
    /// Last known low-fuel state, used to detect transitions in CheckLowFuelWarning and to gate
    /// HandleAlarmAudio.
    /// </summary>
    private bool wasLowFuel;

    // Contador interno para secuenciar los pitidos de peligro asíncronos.
    private float beepTimer;

    private void Awake()
    {
        playerHealth = GetComponent<PlayerHealth>();
        CurrentFuel = Mathf.Clamp(startFuel, 0f, maxFuel);
        // Done in Awake so a source exists before the first Update can reach HandleAlarmAudio.
        SetupAudioSource();
    }

    private void OnEnable()
    {
        if (playerHealth != null)
        {
            // playerHealth is already set here, because Awake runs before OnEnable on the same
            // component.
            playerHealth.OnPlayerDied += StopAlarmCompletely;
        }
    }

    private void OnDisable()
    {
        if (playerHealth != null)
        {
            playerHealth.OnPlayerDied -= StopAlarmCompletely;
        }
        // Runs even while the player is alive, so a disabled component leaves no beep running.
        StopAlarmCompletely();
    }

    private void Update()
    {
        // After death nothing burns, drains or beeps, and the alarm has already been stopped
        // through OnPlayerDied.
        if (playerHealth != null && playerHealth.IsDead)
        {
            return;
        }

        // Order matters: burning may set IsDepleted, which the drain reads in the same frame, and
        // the warning check updates wasLowFuel before the alarm reads it.
        ConsumeFuel();
        DrainHealthIfEmpty();
        CheckLowFuelWarning();
        HandleAlarmAudio();
    }

    // --------------------------------------------------------
    // GESTIÓN DE AUDIO DE ALARMA Y PITIDOS PROGRESIVOS
    // --------------------------------------------------------

    private void SetupAudioSource()
    {
        // A source assigned in the inspector is used as it is, and only a created one is routed
        // and configured here.
        if (alarmAudioSource == null)
        {
            alarmAudioSource = gameObject.AddComponent<AudioSource>();
            AudioManager.RouteToSFX(alarmAudioSource);
            alarmAudioSource.playOnAwake = false;
            alarmAudioSource.spatialBlend = 0f; // Sonido 2D puro (global)
        }
    }

    /// <summary>
    /// Calcula el intervalo y tono dinámicos de la alarma basándose en qué tan vacío esté el depósito.
    /// q = 0 (combustible en el umbral de aviso) -> intervalo lento y tono normal.
    /// q = 1 (0% combustible)  -> intervalo rapidísimo y tono máximo.
    /// </summary>
    private void HandleAlarmAudio()
    {
        // Beeps only while in the low range and only if a clip is assigned.
        if (wasLowFuel && lowFuelAlarmClip != null)
        {
            // q measures how far fuel sits below the threshold: with maxFuel 100 and threshold
            // 0.25 the limit is 25, so at 10 fuel q = 0.6, the interval is lerp(1.2, 0.25, 0.6) =
            // 0.63 s and the pitch is lerp(1, 1.35, 0.6) = 1.21. A threshold of zero or less
            // forces q to 1.
            float emergencyThresholdValue = maxFuel * warningThreshold;
            float q = emergencyThresholdValue > 0f 
                ? Mathf.Clamp01(1f - (CurrentFuel / emergencyThresholdValue)) 
                : 1f;

            // 1. Calculamos el intervalo asíncrono dinámico (se acorta a medida que q sube)
            float dynamicInterval = Mathf.Lerp(maxBeepInterval, minBeepInterval, q);

            // 2. Descontamos la cadencia de tiempo real de forma asíncrona a la simulación del motor
            beepTimer -= Time.deltaTime;

            // 3. ¡Disparo del pitido sincronizado perfectamente con la fórmula dinámica!
            if (beepTimer <= 0f)
            {
                // Reiniciamos el contador interno para el próximo pitido futuro
                beepTimer = dynamicInterval;

                // Aumentamos el tono de reproducción de forma proporcional a q antes de emitir el sonido
                alarmAudioSource.pitch = Mathf.Lerp(baseAlarmPitch, maxAlarmPitch, q);
                // The timer is reloaded only when a beep fires, so a shorter interval takes effect
                // from the next beep. The pitch is set just before PlayOneShot so it applies to
                // this beep.
                alarmAudioSource.PlayOneShot(lowFuelAlarmClip);
            }
        }
    }

    private void StopAlarmCompletely()
    {
        // A zeroed timer makes the next entry into the low range beep at once.
        beepTimer = 0f;
        if (alarmAudioSource != null && alarmAudioSource.isPlaying)
        {
            alarmAudioSource.Stop();
        }
    }

    // --------------------------------------------------------
    // LÓGICA PRINCIPAL DE COMBUSTIBLE
    // --------------------------------------------------------

    private void ConsumeFuel()
    {
        float rateToBurn = IsThrusting ? burnRate : idleBurnRate;
        // A rate of zero or less changes nothing and raises no event. With the default
        // idleBurnRate of 0, fuel burns only while thrusting, so at burnRate 8 a full tank of 100
        // lasts 12.5 s of thrust.
        if (rateToBurn <= 0f) return;

        float previousFuel = CurrentFuel;
        CurrentFuel = Mathf.Max(CurrentFuel - rateToBurn * Time.deltaTime, 0f);

        // Skips the event when the change is too small to tell apart from the previous value.
        if (!Mathf.Approximately(previousFuel, CurrentFuel))
        {
            OnFuelChanged?.Invoke(CurrentFuel, maxFuel);
        }

        // The depleted flag latches here, and only AddFuel clears it.
        if (CurrentFuel <= 0f && !IsDepleted)
        {
            IsDepleted = true;
            OnFuelDepleted?.Invoke();
            Debug.Log("[PlayerFuel] ¡Sin combustible! Activando drenado de vida.");
        }
    }

    private void DrainHealthIfEmpty()
    {
        if (!IsDepleted || playerHealth == null) return;
        // ignoreInvincibility makes this damage get through immunity windows and skips the flash,
        // so the drain is continuous: 5 per second empties 100 health in 20 s.
        playerHealth.TakeDamage(fuelDamageRate * Time.deltaTime, ignoreInvincibility: true);
    }

    private void CheckLowFuelWarning()
    {
        // The bound is inclusive, so with the defaults the low range starts at 25 of 100. A
        // maxFuel of zero or less never counts as low.
        bool isLow = maxFuel > 0f && (CurrentFuel / maxFuel) <= warningThreshold;

        if (isLow != wasLowFuel)
        {
            wasLowFuel = isLow;
            OnLowFuelWarning?.Invoke(isLow);

            if (isLow)
            {
                // Al cruzar por primera vez al umbral de emergencia, reiniciamos a 0 
                // para que emita el primer pitido al instante sin demora.
                beepTimer = 0f;
            }
            else
            {
                // Leaving the low range also stops the source, and HandleAlarmAudio stays idle
                // because wasLowFuel is now false.
                StopAlarmCompletely();
            }
        }
    }

    public void SetThrusting(bool thrusting) => IsThrusting = thrusting;

    public void AddFuel(float amount)
    {
        // Zero or negative amounts are ignored and raise no event.
        if (amount <= 0f) return;

        CurrentFuel = Mathf.Min(CurrentFuel + amount, maxFuel);

        // Any positive fuel ends the depleted state, which stops the health drain and restores
        // full speed.
        if (IsDepleted && CurrentFuel > 0f)
        {
            IsDepleted = false;
            OnFuelRestored?.Invoke();
            Debug.Log("[PlayerFuel] Combustible restaurado. Drenado de vida desactivado.");
        }

        OnFuelChanged?.Invoke(CurrentFuel, maxFuel);
        // Checked here so that refilling above the threshold silences the alarm at once instead of
        // on the next Update.
        CheckLowFuelWarning();
    }
}
