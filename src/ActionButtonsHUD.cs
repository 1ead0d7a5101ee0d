/*
 * Drives two HUD buttons from player events. Start finds the player's dash and scale components,
 * hides the slot of any that is missing or disabled, and subscribes to their events; OnDestroy
 * removes those subscriptions. Each handler starts one coroutine per button, either a scale pulse
 * with a white ring flash or a red horizontal shake, after stopping whatever that button was
 * already running. Update only fades the dash slot by charge availability, and all timing uses
 * unscaled time, so feedback keeps running while time scale is zero.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// HUD de los dos botones de acción: Dash y Escalar. Cada ranura
/// (<see cref="ActionButton"/>) se asigna en el inspector: icono + anillo +
/// pivote de pulso/sacudida y un CanvasGroup opcional.
///
/// - Dash: el icono se atenúa sin cargas y pulsa al empezar un Dash
///   (DashPowerUp.OnDashStarted).
/// - Scale: dos sprites (shrink/grow) que se alternan con
///   ShipScaler.OnSizeChanged y tiñen el icono; pulso de escala + flash
///   blanco del anillo en cada cambio, y sacudida roja horizontal si el
///   intento de crecer se bloquea por falta de hueco (OnGrowBlocked).
/// Cada botón se oculta si el jugador no tiene el componente o está
/// desactivado.
/// </summary>
public class ActionButtonsHUD : MonoBehaviour
{
    /// <summary>
    /// One button slot set up in the inspector; anim and basePos are runtime-only state.
    /// </summary>
    [Serializable]
    private class ActionButton
    {
        public GameObject root;
        public Image icon;              // icono (sprite); se tiñe con el estado
        public Image ring;              // anillo del botón (opcional)
        public RectTransform pulseTarget; // el que escala/sacude
        public CanvasGroup group;       // opcional: opacidad/disponibilidad
        /// <summary>
        /// The coroutine now animating this slot, kept so a new pulse or shake can stop it.
        /// </summary>
        [NonSerialized] public Coroutine anim;
        [NonSerialized] public Vector2 basePos;

        /// <summary>
        /// Puts the pivot back to scale 1 and its rest position, undoing an interrupted animation.
        /// </summary>
        public void ResetTransform()
        {
            if (pulseTarget == null) return;
            pulseTarget.localScale = Vector3.one;
            pulseTarget.anchoredPosition = basePos;
        }
    }

    [SerializeField] private ActionButton dashButton = new ActionButton();
    [SerializeField] private ActionButton scaleButton = new ActionButton();

    [SerializeField] private Sprite shrinkSprite;
    [SerializeField] private Sprite growSprite;

    [SerializeField] private Color dashColor = new Color(1f, 0.66f, 0.32f, 1f);    // naranja
    [SerializeField] private Color shrinkColor = new Color(0.45f, 0.9f, 1f, 1f);   // cian
    [SerializeField] private Color growColor = new Color(0.7f, 1f, 0.55f, 1f);     // verde
    [SerializeField] private Color blockedColor = new Color(1f, 0.3f, 0.3f, 1f);   // rojo (sacudida)
    [SerializeField] private float unavailableAlpha = 0.35f; // Dash sin cargas: apagado pero presente

    [SerializeField] private float pulseScale = 1.18f;
    [SerializeField] private float pulseDuration = 0.18f;

    [SerializeField] private GameObject playerObject;
    private DashPowerUp dash;
    private ShipScaler scaler;
    private bool lastSmall;

    private void Start()
    {
        // Falls back to the object tagged Player when none is assigned.
        if (playerObject == null) playerObject = GameObject.FindWithTag("Player");
        if (playerObject != null)
        {
            dash = playerObject.GetComponent<DashPowerUp>();
            scaler = playerObject.GetComponent<ShipScaler>();
        }
        // A disabled component counts as missing, so its button is hidden and its events are never
        // subscribed.
        if (dash != null && !dash.enabled) dash = null;
        if (scaler != null && !scaler.enabled) scaler = null;

        // Rest position captured once, so shakes always return to the layout position.
        if (dashButton.pulseTarget != null) dashButton.basePos = dashButton.pulseTarget.anchoredPosition;
        if (scaleButton.pulseTarget != null) scaleButton.basePos = scaleButton.pulseTarget.anchoredPosition;

        SetVisible(dashButton, dash != null);
        SetVisible(scaleButton, scaler != null);

        if (dash != null)
        {
            dash.OnDashStarted += HandleDashStarted;
            Tint(dashButton, dashColor);
        }
        if (scaler != null)
        {
            scaler.OnSizeChanged += HandleSizeChanged;
            scaler.OnGrowBlocked += HandleGrowBlocked;
            // The icon starts in step with the ship's current size, before any event arrives.
            lastSmall = scaler.IsSmall;
            RefreshScaleVisual(lastSmall);
        }
    }

    private void OnDestroy()
    {
        // Unsubscribes only from components that were kept in Start.
        if (dash != null) dash.OnDashStarted -= HandleDashStarted;
        if (scaler != null)
        {
            scaler.OnSizeChanged -= HandleSizeChanged;
            scaler.OnGrowBlocked -= HandleGrowBlocked;
        }
    }

    private void Update()
    {
        // Dash sin cargas ni dash en curso: el botón se atenúa
        if (dash != null && dashButton.group != null)
        {
            // Full opacity while charges remain or a dash runs; MoveTowards at 4 per second takes
            // about 0.16 s to fade from 1 to 0.35.
            float target = (dash.CurrentCharges > 0 || dash.IsDashing) ? 1f : unavailableAlpha;
            dashButton.group.alpha = Mathf.MoveTowards(dashButton.group.alpha, target, Time.unscaledDeltaTime * 4f);
        }
    }

    private void HandleDashStarted()
    {
        Pulse(dashButton, dashColor);
    }

    private void HandleSizeChanged(ShipScaler.ShipSize size)
    {
        bool small = size == ShipScaler.ShipSize.Small;
        RefreshScaleVisual(small);   // el sprite cambia con el toggle, no con el intento
        // The pulse settles on the same colour that RefreshScaleVisual has just applied.
        Pulse(scaleButton, small ? growColor : shrinkColor);
    }

    private void HandleGrowBlocked()
    {
        // A block only happens while small, when the icon shows the grow tint, so the shake
        // settles back to growColor.
        Shake(scaleButton, growColor);
    }

    /// <summary>
    /// Small shows the grow sprite in green, large the shrink sprite in cyan; a missing sprite
    /// leaves the current one but the tint still changes.
    /// </summary>
    private void RefreshScaleVisual(bool small)
    {
        // En pequeño se muestra el sprite de crecer; en grande, el de encoger
        if (scaleButton.icon != null)
        {
            Sprite sprite = small ? growSprite : shrinkSprite;
            if (sprite != null) scaleButton.icon.sprite = sprite;
        }
        Tint(scaleButton, small ? growColor : shrinkColor);
    }

    private static void SetVisible(ActionButton b, bool visible)
    {
        if (b.root != null) b.root.SetActive(visible);
    }

    private static void Tint(ActionButton b, Color c)
    {
        if (b.icon != null) b.icon.color = c;
        if (b.ring != null) b.ring.color = c;
    }

    private void Pulse(ActionButton b, Color restColor)
    {
        // Hidden or unassigned slots are not animated.
        if (b.root == null || !b.root.activeInHierarchy) return;
        // Stopping and resetting first keeps an interrupted pulse or shake from leaving the pivot
        // scaled or shifted.
        if (b.anim != null) StopCoroutine(b.anim);
        b.ResetTransform();
        b.anim = StartCoroutine(PulseRoutine(b, restColor));
    }

    private void Shake(ActionButton b, Color restColor)
    {
        if (b.root == null || !b.root.activeInHierarchy) return;
        if (b.anim != null) StopCoroutine(b.anim);
        b.ResetTransform();
        b.anim = StartCoroutine(ShakeRoutine(b, restColor));
    }

    private IEnumerator PulseRoutine(ActionButton b, Color restColor)
    {
        RectTransform t = b.pulseTarget;
        float time = 0f;
        while (time < pulseDuration)
        {
            time += Time.unscaledDeltaTime;
            float p = Mathf.Clamp01(time / pulseDuration);
            // At p = 0.5 the weight is 1, so the pivot peaks at pulseScale, 1.18 by default,
            // halfway through.
            float w = Mathf.Sin(p * Mathf.PI);   // 0 → 1 → 0
            if (t != null) t.localScale = Vector3.one * Mathf.Lerp(1f, pulseScale, w);
            // Only the ring flashes white; the icon keeps its tint.
            if (b.ring != null) b.ring.color = Color.Lerp(restColor, Color.white, w);
            yield return null;
        }
        if (t != null) t.localScale = Vector3.one;
        // Sets icon and ring to the rest colour, covering a final frame whose weight was not
        // exactly 0.
        Tint(b, restColor);
        b.anim = null;
    }

    private IEnumerator ShakeRoutine(ActionButton b, Color restColor)
    {
        RectTransform t = b.pulseTarget;
        Vector2 basePos = b.basePos;
        float time = 0f;
        const float duration = 0.3f;

        // Icon and ring turn red for the whole shake.
        Tint(b, blockedColor);
        while (time < duration)
        {
            time += Time.unscaledDeltaTime;
            float strength = 1f - Mathf.Clamp01(time / duration);
            // A 7-unit horizontal swing that fades linearly to zero; at 70 radians per second the
            // 0.3 s shake makes about 3.3 oscillations.
            if (t != null) t.anchoredPosition = basePos + new Vector2(Mathf.Sin(time * 70f) * 7f * strength, 0f);
            yield return null;
        }
        if (t != null) t.anchoredPosition = basePos;
        Tint(b, restColor);
        b.anim = null;
    }
}
