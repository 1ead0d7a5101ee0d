/*
 * Scrolls the credits upward automatically and lets the keyboard or gamepad scroll them by hand.
 * Any manual input or mouse-wheel movement pauses the automatic motion for a while. Opening resets
 * the view to the top through the OnOpened hook, and Update calls the base Update first so
 * cancel-to-close keeps working. Scrolling moves content.anchoredPosition.y within the range from
 * 0 to the content height minus the viewport height.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class CreditsMenu : MenuSubPanel
{
    // ------------------------------------------------------------------
    // Panel de créditos. Hereda de MenuSubPanel el ciclo de vida del panel.
    // El contenido sube solo; con flechas/WS o el stick izquierdo se
    // desplaza a mano y, tras un rato sin input, el auto-scroll se reanuda.
    // ------------------------------------------------------------------

    [SerializeField] private ScrollRect scrollRect;
    [SerializeField] private float scrollSpeed = 45f;       // Velocidad del auto-scroll
    [SerializeField] private float startDelay = 1.5f;       // Espera antes de empezar a subir
    [SerializeField] private float resumeAfterInput = 3f;   // Espera tras input manual
    [SerializeField] private float manualSpeed = 400f;      // Velocidad del scroll manual

    /// <summary>
    /// Seconds left before automatic scrolling resumes. It is set to startDelay on open and after
    /// each wrap, and to resumeAfterInput after manual or wheel input.
    /// </summary>
    private float waitTimer;

    // Al abrir, volvemos arriba del todo y esperamos antes de desplazar
    protected override void OnOpened()
    {
        waitTimer = startDelay;
        if (scrollRect != null)
        {
            // Forces a layout pass so the sizes are current before the normalized position is set.
            // A value of 1 is the top of a vertical ScrollRect.
            Canvas.ForceUpdateCanvases();
            scrollRect.verticalNormalizedPosition = 1f;
        }
    }

    protected override void Update()
    {
        base.Update();
        if (scrollRect == null || scrollRect.content == null || !gameObject.activeInHierarchy) return;

        RectTransform content = scrollRect.content;
        float viewportHeight = scrollRect.viewport != null
            ? scrollRect.viewport.rect.height
            : ((RectTransform)scrollRect.transform).rect.height;
        // When the content fits inside the viewport there is nothing to scroll. For example, 500
        // units of content in an 800-unit viewport gives maxScroll 0, and Update returns early.
        float maxScroll = Mathf.Max(0f, content.rect.height - viewportHeight);
        if (maxScroll <= 0f) return;

        // Tiempo sin escalar: funciona también con el juego en pausa
        float delta = Time.unscaledDeltaTime;
        float input = ManualInput();
        Vector2 position = content.anchoredPosition;

        if (input != 0f)
        {
            // At full deflection the content moves manualSpeed units per second, clamped to the
            // scrollable range. The resume delay restarts on every frame the input is held.
            position.y = Mathf.Clamp(position.y + input * manualSpeed * delta, 0f, maxScroll);
            content.anchoredPosition = position;
            waitTimer = resumeAfterInput;
            return;
        }

        // La rueda del ratón la gestiona el ScrollRect; solo pausamos el auto-scroll
        if (Mouse.current != null && Mouse.current.scroll.ReadValue().y != 0f)
        {
            waitTimer = resumeAfterInput;
            return;
        }

        if (waitTimer > 0f)
        {
            waitTimer -= delta;
            return;
        }

        // Automatic scrolling is not clamped. At 45 units per second, a 900-unit overflow reaches
        // the end in 20 s. It then runs 60 units further (about 1.3 s) before jumping back to 0
        // and waiting startDelay again.
        position.y += scrollSpeed * delta;
        // Un pequeño margen tras el final antes de volver a empezar
        if (position.y >= maxScroll + 60f)
        {
            position.y = 0f;
            waitTimer = startDelay;
        }
        content.anchoredPosition = position;
    }

    // Positivo = bajar en los créditos, negativo = subir
    private static float ManualInput()
    {
        float value = 0f;

        Keyboard keyboard = Keyboard.current;
        if (keyboard != null)
        {
            if (keyboard.downArrowKey.isPressed || keyboard.sKey.isPressed) value++;
            if (keyboard.upArrowKey.isPressed || keyboard.wKey.isPressed) value--;
        }

        Gamepad gamepad = Gamepad.current;
        if (gamepad != null)
        {
            // Pushing the stick up gives a positive y, so the value is subtracted to match the
            // down-is-positive convention. Keys and stick add together, which is why the result is
            // clamped to -1..1 after the 0.2 dead zone.
            value -= gamepad.leftStick.ReadValue().y;
        }

        // Zona muerta
        if (Mathf.Abs(value) < 0.2f) return 0f;
        return Mathf.Clamp(value, -1f, 1f);
    }
}
