/*
 * Keeps the HUD in step with the player. On Start it copies the bar and warning-icon materials,
 * finds the player object and subscribes to its health, fuel, star and low-fuel events. It then
 * reads the current values once, so the bars are correct before any event fires. Each update turns
 * current/max into a slider value and blends a colour. That colour is written into the private
 * material copy, or onto the Image when no copy exists. A low-fuel signal starts a per-frame
 * coroutine that flashes two icon groups in opposite phase, and OnDestroy unsubscribes and
 * destroys every material copy.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;

public class PlayerHUD : MonoBehaviour
{
    [Header("Barras Principales")]
    [SerializeField] private Slider healthBar;
    [SerializeField] private Image healthFill;
    [SerializeField] private Material healthMaterial;

    [SerializeField] private Slider fuelBar;
    [SerializeField] private Image fuelFill;
    [SerializeField] private Material fuelMaterial;

    [SerializeField] private Color healthColorFull = new Color(0.2f, 0.8f, 0.2f, 1f);
    [SerializeField] private Color healthColorCritical = new Color(0.9f, 0.1f, 0.1f, 1f);
    [SerializeField] private Color fuelColorFull = new Color(0.2f, 0.5f, 0.9f, 1f);
    [SerializeField] private Color fuelColorLow = new Color(0.9f, 0.5f, 0.1f, 1f);
    /// <summary>
    /// Shader property names that ApplyBaseAndEmissionColor tries first; when a material lacks the
    /// base one, _Color is used instead.
    /// </summary>
    [SerializeField] private string baseColorProperty = "_BaseColor";
    [SerializeField] private string emissionColorProperty = "_EmissionColor";

    [Header("Advertencia de Combustible Bajo")]
    [SerializeField] private GameObject lowFuelWarningContainer;
    [SerializeField] private Image[] warningIconsA;
    [SerializeField] private Material warningMaterialA;
    [SerializeField] private Image[] warningIconsB;
    [SerializeField] private Material warningMaterialB;

    [SerializeField] private Color warningBaseColor = Color.red;
    [SerializeField] private Color warningFlashColor = Color.white;
    [SerializeField] private Color warningTransparentColor = Color.red;
    [SerializeField] private Color warningFlashTransparentColor = Color.white;
    /// <summary>
    /// Multiplies Time.time before Mathf.PingPong; at 3, a full base-flash-base cycle takes two
    /// thirds of a second.
    /// </summary>
    [SerializeField] private float warningBlinkSpeed = 3f;

    [Header("Textos de Estado")]
    [SerializeField] private TextMeshProUGUI starsText;
    [SerializeField] private TextMeshProUGUI healthValueText;
    [SerializeField] private TextMeshProUGUI fuelValueText;

    [Header("Configuración Multijugador / Referencias")]
    [SerializeField] private GameObject playerObject;

    private PlayerHealth playerHealth;
    private PlayerFuel playerFuel;
    private PlayerScore playerScore;

    /// <summary>
    /// Private copies, so colour changes never touch the shared material assets; they are created
    /// in InitializeMaterials and destroyed in OnDestroy.
    /// </summary>
    private Material healthMaterialInstance;
    private Material fuelMaterialInstance;

    private Material warningMatAInstance;
    /// <summary>
    /// Holds one copy per non-null B icon, in creation order; the blink routine looks them up by
    /// icon index.
    /// </summary>
    private System.Collections.Generic.List<Material> warningMatBInstances = new System.Collections.Generic.List<Material>();

    /// <summary>
    /// Handle of the running blink, kept so a repeated low-fuel signal can stop the old loop before
    /// a new one starts.
    /// </summary>
    private Coroutine blinkCoroutine;

    private void Start()
    {
        // Materials are copied before the first update so that InitializeHUD writes its colours
        // into the copies rather than the assets.
        InitializeMaterials();

        if (playerObject == null)
        {
            playerObject = GameObject.FindWithTag("Player");
        }

        if (playerObject == null)
        {
            Debug.LogError("[PlayerHUD] No se encontró el Player. Asígnalo en el Inspector o asegúrate de que tenga el Tag 'Player'.");
            // Returning here leaves the component references null, so nothing is subscribed and
            // the bars keep their editor values; UnsubscribeFromEvents tolerates that.
            return;
        }

        playerHealth = playerObject.GetComponent<PlayerHealth>();
        playerFuel = playerObject.GetComponent<PlayerFuel>();
        playerScore = playerObject.GetComponent<PlayerScore>();

        SubscribeToEvents();
        // The events only report changes, so the current values are pulled once here to fill the
        // bars, and the warning starts hidden.
        InitializeHUD();
    }

    private void OnDestroy()
    {
        // Unsubscribing first keeps the player's events from calling into a destroyed HUD.
        UnsubscribeFromEvents();

        if (healthMaterialInstance != null)
        {
            Destroy(healthMaterialInstance);
        }

        if (fuelMaterialInstance != null)
        {
            Destroy(fuelMaterialInstance);
        }

        if (warningMatAInstance != null)
        {
            Destroy(warningMatAInstance);
        }

        foreach (var matB in warningMatBInstances)
        {
            if (matB != null)
            {
                Destroy(matB);
            }
        }
        warningMatBInstances.Clear();
    }

    private void InitializeMaterials()
    {
        if (healthFill != null)
        {
            // An assigned material wins; otherwise the Image's current material is copied. With
            // neither, the bar is tinted through Image.color.
            Material baseMat = healthMaterial != null ? healthMaterial : healthFill.material;
            if (baseMat != null)
            {
                healthMaterialInstance = new Material(baseMat);
                healthFill.material = healthMaterialInstance;
            }
        }

        if (fuelFill != null)
        {
            Material baseMat = fuelMaterial != null ? fuelMaterial : fuelFill.material;
            if (baseMat != null)
            {
                fuelMaterialInstance = new Material(baseMat);
                fuelFill.material = fuelMaterialInstance;
            }
        }

        if (warningIconsA != null)
        {
            foreach (var icon in warningIconsA)
            {
                if (icon == null) continue;

                Material baseMat = warningMaterialA != null ? warningMaterialA : icon.material;
                if (baseMat != null)
                {
                    // All A icons share one copy, so they blink together.
                    if (warningMatAInstance == null) warningMatAInstance = new Material(baseMat);
                    icon.material = warningMatAInstance;
                }
            }
        }

        if (warningIconsB != null && warningIconsB.Length > 0)
        {
            // Cleared first so a second call does not keep copies from an earlier one; null icons
            // get no copy.
            warningMatBInstances.Clear();
            foreach (var icon in warningIconsB)
            {
                if (icon == null) continue;

                Material baseMat = warningMaterialB != null ? warningMaterialB : icon.material;
                if (baseMat != null)
                {
                    Material newMatInstance = new Material(baseMat);
                    icon.material = newMatInstance;

                    warningMatBInstances.Add(newMatInstance);
                }
            }
        }
    }

    private void SubscribeToEvents()
    {
        if (playerHealth != null)
        {
            playerHealth.OnHealthChanged += UpdateHealthBar;
            playerHealth.OnPlayerDied += OnPlayerDied;
        }

        if (playerFuel != null)
        {
            playerFuel.OnFuelChanged += UpdateFuelBar;
            playerFuel.OnLowFuelWarning += HandleLowFuelWarning;
        }

        if (playerScore != null)
        {
            playerScore.OnStarsChanged += UpdateStarsText;
        }
    }

    private void UnsubscribeFromEvents()
    {
        if (playerHealth != null)
        {
            playerHealth.OnHealthChanged -= UpdateHealthBar;
            playerHealth.OnPlayerDied -= OnPlayerDied;
        }

        if (playerFuel != null)
        {
            playerFuel.OnFuelChanged -= UpdateFuelBar;
            playerFuel.OnLowFuelWarning -= HandleLowFuelWarning;
        }

        if (playerScore != null)
        {
            playerScore.OnStarsChanged -= UpdateStarsText;
        }
    }

    private void InitializeHUD()
    {
        if (playerHealth != null)
        {
            UpdateHealthBar(playerHealth.CurrentHealth, playerHealth.MaxHealth);
        }

        if (playerFuel != null)
        {
            UpdateFuelBar(playerFuel.CurrentFuel, playerFuel.MaxFuel);
        }

        if (playerScore != null)
        {
            UpdateStarsText(playerScore.CurrentStars, playerScore.TotalStars);
        }

        if (lowFuelWarningContainer != null)
        {
            lowFuelWarningContainer.SetActive(false);
        }
    }

    private void UpdateHealthBar(float current, float max)
    {
        if (healthBar == null) return;

        // A max of zero or below yields 0 instead of dividing by zero. For example, 40 of 100
        // gives 0.4, and InverseLerp(0.3, 0.5) then gives 0.5, so the colour sits halfway between
        // critical and full. At 30% or less the bar is fully critical, and at 50% or more it is
        // fully the full colour.
        float normalizedHealth = max > 0 ? current / max : 0f;
        healthBar.value = normalizedHealth;

        float t = Mathf.InverseLerp(0.3f, 0.5f, normalizedHealth);
        Color targetColor = Color.Lerp(healthColorCritical, healthColorFull, t);

        ApplyBaseAndEmissionColor(healthMaterialInstance, healthFill, targetColor);

        if (healthValueText != null)
        {
            // Rounding is for display only; the slider keeps the unrounded fraction.
            healthValueText.text = $"{Mathf.RoundToInt(current)} / {Mathf.RoundToInt(max)}";
        }
    }

    private void UpdateFuelBar(float current, float max)
    {
        if (fuelBar == null) return;

        float normalizedFuel = max > 0 ? current / max : 0f;
        fuelBar.value = normalizedFuel;

        // The narrow 0.23–0.27 band makes the colour switch almost at once: 25% fuel gives t =
        // 0.5, and 23% or less is fully the low colour.
        float t = Mathf.InverseLerp(0.23f, 0.27f, normalizedFuel);
        Color targetColor = Color.Lerp(fuelColorLow, fuelColorFull, t);

        ApplyBaseAndEmissionColor(fuelMaterialInstance, fuelFill, targetColor);

        if (fuelValueText != null)
        {
            fuelValueText.text = $"{Mathf.RoundToInt(current)} / {Mathf.RoundToInt(max)}";
        }
    }

    private void UpdateStarsText(int current, int total)
    {
        if (starsText == null) return;
        starsText.text = $"{current} / {total}";
    }

    private void HandleLowFuelWarning(bool isLow)
    {
        if (lowFuelWarningContainer == null) return;

        if (isLow)
        {
            lowFuelWarningContainer.SetActive(true);
            if (blinkCoroutine != null)
            {
                // Stopping the old routine prevents two loops from writing colours at once when
                // the warning fires twice.
                StopCoroutine(blinkCoroutine);
            }
            blinkCoroutine = StartCoroutine(BlinkWarningRoutine());
        }
        else
        {
            if (blinkCoroutine != null)
            {
                StopCoroutine(blinkCoroutine);
                blinkCoroutine = null;
            }
            lowFuelWarningContainer.SetActive(false);
        }
    }

    private void OnPlayerDied()
    {
        // Death reuses the off path, so the blink stops and the container hides.
        HandleLowFuelWarning(false);
    }

    private IEnumerator BlinkWarningRoutine()
    {
        while (true)
        {
            // Time.time is scaled time, so the blink freezes in place while the time scale is
            // zero.
            float blinkT = Mathf.PingPong(Time.time * warningBlinkSpeed, 1f);

            Color transparentNow = Color.Lerp(
                warningTransparentColor,
                warningFlashTransparentColor,
                blinkT
            );

            // Using 1 - blinkT makes the B icons brightest while the A colour is at its starting
            // end, so the two groups alternate.
            Color iconNow = Color.Lerp(
                warningBaseColor,
                warningFlashColor,
                1f - blinkT
            );

            if (warningIconsA != null && warningIconsA.Length > 0)
            {
                for (int i = 0; i < warningIconsA.Length; i++)
                {
                    ApplyBaseAndEmissionColor(warningMatAInstance, warningIconsA[i], transparentNow);
                }
            }

            if (warningIconsB != null && warningIconsB.Length > 0)
            {
                for (int i = 0; i < warningIconsB.Length; i++)
                {
                    // An icon with no matching copy gets null and is tinted through its Image
                    // instead.
                    Material matB = (i < warningMatBInstances.Count) ? warningMatBInstances[i] : null;
                    ApplyBaseAndEmissionColor(matB, warningIconsB[i], iconNow);
                }
            }

            // Repeats once per frame until HandleLowFuelWarning stops it.
            yield return null;
        }
    }

    private void ApplyBaseAndEmissionColor(Material matInstance, Image imageFallback, Color color)
    {
        if (matInstance != null)
        {
            // Base and emission both receive the same colour. A material with neither property is
            // left unchanged, and the Image colour is only touched when no material copy exists.
            if (matInstance.HasProperty(baseColorProperty))
            {
                matInstance.SetColor(baseColorProperty, color);
            }
            else if (matInstance.HasProperty("_Color"))
            {
                matInstance.SetColor("_Color", color);
            }

            if (matInstance.HasProperty(emissionColorProperty))
            {
                matInstance.SetColor(emissionColorProperty, color);
            }
            else if (matInstance.HasProperty("_EmissionColor"))
            {
                matInstance.SetColor("_EmissionColor", color);
            }
        }
        else if (imageFallback != null)
        {
            imageFallback.color = color;
        }
    }
}
