/*
 * Gives the ship a limited number of dashes, one per charge slider, triggered by the E key. Update
 * checks the key and CanDash, then PerformDashRoutine spends the rightmost full charge, drains its
 * slider over the dash and forces the Rigidbody's X velocity every physics step. The same routine
 * drives the particles, the sound and the isDashing flag on ShipController. At Awake each slider's
 * fill image gets its own material copy so it can glow during a dash. AddCharge is the public way
 * to refill, OnDestroy releases the copies, and PlayerHealth.IsDead blocks new dashes and cuts a
 * running one short.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.InputSystem;

/// <summary>
/// DashPowerUp - Sistema de dash con cargas:
/// - Velocidad de dash: 35 (se fija la velocidad en X del Rigidbody)
/// - Duración: 1.5 s
/// - Cooldown entre usos: 0.5 s
/// - Una carga por cada slider asignado
/// Además añade soporte visual con Particle System y UI Slider.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
public class DashPowerUp : MonoBehaviour
{
    [Header("Physics Settings")]
    [SerializeField] private float dashSpeed = 35f;          // Velocidad en X durante el dash
    [SerializeField] private float dashDuration = 1.5f;     // Duración del impulso sostenido
    [SerializeField] private float cooldownBetweenUses = 0.5f; // Tiempo mínimo entre dashes

    [Header("Effects")]
    [SerializeField] private GameObject dashParticlesObject; // Contenedor del Particle System (ej. "Cylinder")
    [SerializeField] private AudioClip dashSoundClip;

    [Header("UI Feedback")]
    [SerializeField] private List<Slider> chargeSliders = new List<Slider>(); // Slider CHARGE 1, 2 y 3
    [SerializeField] private Color defaultEmissionColor = Color.black;
    [SerializeField] private Color activeEmissionColor = new Color(0f, 1f, 1f, 1f); // Cian brillante
    [SerializeField] private float emissionBoost = 3.5f;      // Intensidad extra de emisión

    // Estado
    private List<Material> fillMaterials = new List<Material>(); // Materiales instancia para cada slider
    /// <summary>
    /// A cached property ID avoids a string lookup on every SetColor call.
    /// </summary>
    private static readonly int EmissionColorProp = Shader.PropertyToID("_EmissionColor");
    private Rigidbody rb;
    private PlayerHealth playerHealth;
    private ShipController shipController;
    private AudioSource audioSource;
    private ParticleSystem cachedParticleSystem;

    private int currentCharges;
    /// <summary>
    /// Starts far in the past so the first press always passes the cooldown test.
    /// </summary>
    private float lastDashTime = -99f;
    private bool isDashing;

    public int CurrentCharges { get { return currentCharges; } }
    /// <summary>
    /// Counts every slider entry, including null ones.
    /// </summary>
    public int MaxCharges { get { return chargeSliders.Count; } }
    public bool IsDashing { get { return isDashing; } }

    /// <summary>
    /// Raised at the start of each dash, before the charge is consumed.
    /// </summary>
    public event System.Action OnDashStarted;

    private void Awake()
    {
        rb = GetComponent<Rigidbody>();
        playerHealth = GetComponent<PlayerHealth>();
        shipController = GetComponent<ShipController>();

        // Configurar audio
        if (dashSoundClip != null)
        {
            // The source is created only when a clip is assigned. RouteToSFX does nothing if
            // AudioManager has no Instance yet; a source left without a group is then picked up by
            // AudioManager's RouteSceneAudioSources if that runs later.
            audioSource = gameObject.AddComponent<AudioSource>();
            AudioManager.RouteToSFX(audioSource);
            audioSource.playOnAwake = false;
            audioSource.spatialBlend = 0f; // Sonido 2D
        }

        // Configurar partículas de forma eficiente (cachear ParticleSystem)
        if (dashParticlesObject != null)
        {
            cachedParticleSystem = dashParticlesObject.GetComponent<ParticleSystem>();
            // Hidden until the first dash.
            dashParticlesObject.SetActive(false); // Ocultar al iniciar
        }

        // Must run before SetSlidersEmission, which iterates fillMaterials.
        SetupSliderMaterials();

        // Inicializar cargas
        currentCharges = chargeSliders.Count;
        InitSlidersUI();
        SetSlidersEmission(false);
    }

    /// <summary>
    /// Instancia un material por cada Slider para poder variar su emisión (tubo de neón)
    /// sin afectar a los demás sliders ni al prefab original.
    /// </summary>
    private void SetupSliderMaterials()
    {
        // Clearing first keeps exactly one entry per slider, with null where a slider has no fill
        // Image or material.
        fillMaterials.Clear();
        foreach (Slider s in chargeSliders)
        {
            if (s != null && s.fillRect != null)
            {
                Image img = s.fillRect.GetComponent<Image>();
                if (img != null && img.material != null)
                {
                    // The copy means emission changes affect only this Image and not the material
                    // it was made from.
                    Material matInstance = new Material(img.material);
                    matInstance.EnableKeyword("_EMISSION");
                    img.material = matInstance;
                    fillMaterials.Add(matInstance);
                    continue;
                }
            }

            fillMaterials.Add(null);
        }
    }


    private void Update()
    {
        // No permitir dash si el jugador está muerto o el juego terminó
        if (playerHealth != null && playerHealth.IsDead) return;

        // Activar dash con la tecla 'E'
        bool dashPressed = Keyboard.current?.eKey.wasPressedThisFrame == true;

        // Keyboard.current is null when no keyboard is present; the ?. and == true turn that case
        // into false.
        if (dashPressed && CanDash())
        {
            StartCoroutine(PerformDashRoutine());
        }
    }

    private bool CanDash()
    {
        // A dash needs three things: no dash running, a charge left, and at least
        // cooldownBetweenUses since the last dash began. Because lastDashTime is set when a dash
        // starts and the default dash (1.5 s) is longer than the default cooldown (0.5 s), the
        // isDashing check is the one that blocks presses during a dash.
        return !isDashing && currentCharges > 0 && Time.time >= lastDashTime + cooldownBetweenUses;
    }

    private IEnumerator PerformDashRoutine()
    {
        isDashing = true;
        lastDashTime = Time.time;

        OnDashStarted?.Invoke();

        if (shipController != null)
        {
            shipController.isDashing = true;
        }

        // Calcular qué slider usar para esta carga (la última activa de derecha a izquierda)
        int sliderIndex = currentCharges - 1;
        // With 3 charges the dash uses slider index 2, then 1, then 0, so the bars drain from
        // right to left. The bounds check leaves currentSlider null instead of throwing.
        Slider currentSlider = (sliderIndex >= 0 && sliderIndex < chargeSliders.Count) ? chargeSliders[sliderIndex] : null;

        // Consumir carga y actualizar fluorescencia cian de los materiales
        currentCharges--;
        // Emission turns on for every slider's material at once, not only for the one that is
        // draining.
        SetSlidersEmission(true);

        // Activar partículas de neón de forma eficiente (cachear referencia del ParticleSystem)
        if (dashParticlesObject != null)
        {
            dashParticlesObject.SetActive(true);
            if (cachedParticleSystem != null) cachedParticleSystem.Play();
        }

        // Reproducir sonido
        if (audioSource != null && dashSoundClip != null)
        {
            audioSource.pitch = Random.Range(0.95f, 1.1f); // Variedad del sonido
            audioSource.PlayOneShot(dashSoundClip);
        }

        // Impulso sostenido en +X durante dashDuration
        float timer = 0f;
        // The loop advances one physics step at a time, so with a 0.02 s fixed step a 1.5 s dash
        // lasts 75 steps. Setting the velocity directly holds X at dashSpeed whatever the speed
        // was before, while Y and Z keep their values.
        while (timer < dashDuration)
        {
            // Abortar impulso si el jugador ha muerto durante el dash
            if (playerHealth != null && playerHealth.IsDead) break;

            // Actualizar vaciado de la barra de UI de forma lineal (salvo si una recarga ya la rellenó)
            if (currentSlider != null && sliderIndex >= currentCharges)
            {
                // Example: a timer of 0.75 out of 1.5 gives t=0.5 and a half-full bar.
                float tNormalized = timer / dashDuration;
                currentSlider.value = Mathf.Lerp(1f, 0f, tNormalized);
            }

            // Impulso persistente en X
            Vector3 velocity = rb.linearVelocity;
            velocity.x = dashSpeed;
            rb.linearVelocity = velocity;

            timer += Time.fixedDeltaTime;
            yield return new WaitForFixedUpdate();
        }

        // Apurar valor final por si acaso se apagó antes por la muerte
        if (currentSlider != null && sliderIndex >= currentCharges)
        {
            // Forces the empty state even if the loop broke early, then hides the fill so the
            // spent slot reads as empty.
            currentSlider.value = 0f;
            if (currentSlider.fillRect != null)
            {
                currentSlider.fillRect.gameObject.SetActive(false);
            }
        }

        // Detener partículas de forma eficiente
        if (dashParticlesObject != null)
        {
            if (cachedParticleSystem != null)
            {
                // StopEmitting lets live particles finish and leaves the object active; the object
                // is hidden only on the path without a ParticleSystem.
                cachedParticleSystem.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            }
            else
            {
                dashParticlesObject.SetActive(false);
            }
        }

        // Volver el tubo de neón a la normalidad (sin emisión)
        SetSlidersEmission(false);

        if (shipController != null)
        {
            // Cleared only after the loop, so ShipController sees the flag for the whole dash.
            shipController.isDashing = false;
        }

        isDashing = false;
    }

    /// <summary>
    /// Enciende o apaga el brillo fluorescente (neón cian) de las cargas usando los materiales instanciados.
    /// </summary>
    private void SetSlidersEmission(bool active)
    {
        // The active colour is multiplied by emissionBoost: cyan (0,1,1) times 3.5 gives
        // (0,3.5,3.5), an HDR value above 1.
        Color targetEmission = active ? (activeEmissionColor * emissionBoost) : defaultEmissionColor;
        foreach (Material mat in fillMaterials)
        {
            if (mat != null && mat.HasProperty(EmissionColorProp))
            {
                mat.SetColor(EmissionColorProp, targetEmission);
            }
        }
    }

    private void InitSlidersUI()
    {
        for (int i = 0; i < chargeSliders.Count; i++)
        {
            if (chargeSliders[i] != null)
            {
                chargeSliders[i].minValue = 0f;
                chargeSliders[i].maxValue = 1f;
                chargeSliders[i].value = 1f; // Llenos al inicio
                if (chargeSliders[i].fillRect != null)
                {
                    chargeSliders[i].fillRect.gameObject.SetActive(true);
                }
            }
        }
    }

    /// <summary>
    /// Añade cargas y visualmente rellena los sliders correspondientes (de izquierda a derecha).
    /// </summary>
    public void AddCharge(int amount = 1)
    {
        // The clamp to 0..slider count drops extra charges, and a negative amount can lower the
        // count but never below zero. Every slider is then redrawn: with 3 sliders and 2 charges,
        // indices 0 and 1 are full and 2 is empty, which also resets a partly drained bar.
        currentCharges = Mathf.Clamp(currentCharges + amount, 0, chargeSliders.Count);

        for (int i = 0; i < chargeSliders.Count; i++)
        {
            if (chargeSliders[i] != null)
            {
                bool isFilled = i < currentCharges;
                chargeSliders[i].value = isFilled ? 1f : 0f;
                if (chargeSliders[i].fillRect != null)
                {
                    chargeSliders[i].fillRect.gameObject.SetActive(isFilled);
                }
            }
        }
    }

    private void OnDestroy()
    {
        // Limpiar materiales instanciados para evitar memory leaks
        foreach (Material mat in fillMaterials)
        {
            // The Images still reference these copies; destroying them here releases the instanced
            // materials together with the component.
            if (mat != null) Destroy(mat);
        }
    }
}
