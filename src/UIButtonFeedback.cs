/*
 * Ties a button's look to EventSystem selection. Hovering selects the button, and select and
 * deselect swap the label material, enlarge the font and toggle an icon. This way mouse hover and
 * keyboard or gamepad focus show the same highlight. Hover and click sounds go through
 * AudioManager only when clips are assigned.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

public class UIButtonFeedback
    : MonoBehaviour, IPointerEnterHandler, ISelectHandler, IDeselectHandler, IPointerClickHandler, ISubmitHandler
{
    // ------------------------------------------------------------------
    // ARQUITECTURA (encabezado)
    // ------------------------------------------------------------------
    // Feedback de botón reutilizable para la UI (menú principal, pausa,
    // etc.): al seleccionarse cambia el material y la escala del texto TMP,
    // muestra un icono de selección y reproduce SFX de foco/click vía
    // AudioManager, para cubrir tanto navegación por puntero como por
    // gamepad/teclado.
    // ------------------------------------------------------------------

    [SerializeField] private TMP_Text label;
    [SerializeField] private Material normalMaterial;
    [SerializeField] private Material selectedMaterial;
    [SerializeField] private float selectedScale = 1.1f;
    [SerializeField] private GameObject selectionIcon;
    [SerializeField] private AudioClip hoverClip;
    [SerializeField] private AudioClip clickClip;

    /// <summary>
    /// Captured once in Awake. ApplyState multiplies this value instead of the live size, so
    /// repeated selections never compound: 40 becomes 44 at 1.1 and returns to 40.
    /// </summary>
    private float baseFontSize;

    private void Awake()
    {
        if (label != null) baseFontSize = label.fontSize;
    }

    private void OnEnable()
    {
        // A button that is already selected when it becomes enabled shows its highlight without
        // waiting for a new OnSelect.
        ApplyState(EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject);
    }

    private void OnDisable()
    {
        ApplyState(false);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // Mover puntero y mover foco siempre se mantienen sincronizados,
        // para que no se desincronicen al alternar entre raton y gamepad.
        if (EventSystem.current != null)
            EventSystem.current.SetSelectedGameObject(gameObject);
    }

    public void OnSelect(BaseEventData eventData)
    {
        ApplyState(true);
        // The hover sound is tied to selection changes, so pointer entry and keyboard or gamepad
        // navigation both trigger it. Re-entering a button that is still selected plays nothing.
        if (hoverClip != null) AudioManager.Instance?.PlaySFX(hoverClip, 1f);
    }

    public void OnDeselect(BaseEventData eventData)
    {
        ApplyState(false);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        PlayClick();
    }

    public void OnSubmit(BaseEventData eventData)
    {
        PlayClick();
    }

    private void PlayClick()
    {
        if (clickClip != null) AudioManager.Instance?.PlaySFX(clickClip, 1f);
    }

    private void ApplyState(bool selected)
    {
        if (label != null)
        {
            Material material = selected ? selectedMaterial : normalMaterial;
            if (material != null) label.fontSharedMaterial = material;

            // A label whose font size was 0 at Awake is never rescaled; only its material and the
            // icon change.
            if (baseFontSize > 0f)
                label.fontSize = selected ? baseFontSize * selectedScale : baseFontSize;
        }

        if (selectionIcon != null) selectionIcon.SetActive(selected);
    }
}
