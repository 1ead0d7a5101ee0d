/*
 * Base for overlay panels such as CreditsMenu and OptionsMenu. The static Active property holds
 * the single open panel. Open and Close swap the panel with a caller-supplied parent object and
 * move UI focus. Subclasses customise behaviour through OnOpened and OnClosing. They must call the
 * base Awake, OnDestroy and Update, or the back button and the cancel key stop closing the panel.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.UI;

public class MenuSubPanel : MonoBehaviour
{
    // ------------------------------------------------------------------
    // ARQUITECTURA (reutilizable para el panel de Opciones en el menú
    // principal y en la pausa)
    // ------------------------------------------------------------------
    // Un sub-panel sabe abrirse y cerrarse solo: Open() recibe qué objetos
    // ocultar (el contenido principal del menú) y a cuál devolver la
    // selección al cerrar; Close() restaura ambas cosas y el botón de
    // "regresar" se conecta en Awake a Close(). Solo puede haber un panel
    // activo a la vez: abrir otro cierra el anterior, y un Disable solo
    // limpia Active si este panel aún es el activo.
    // ------------------------------------------------------------------

    [SerializeField] private bool closeWithCancel = true;
    [SerializeField] protected GameObject firstSelected;
    [SerializeField] protected Button backButton;

    /// <summary>
    /// Both are remembered on each Open call and used by Close. CloseWithoutReturn leaves them set
    /// but never uses them.
    /// </summary>
    private GameObject hiddenWhileOpen;
    private GameObject selectOnClose;

    public static MenuSubPanel Active { get; private set; }
    public static bool AnyOpen => Active != null;

    protected virtual void Awake()
    {
        if (backButton != null) backButton.onClick.AddListener(Close);
    }

    protected virtual void OnDestroy()
    {
        if (backButton != null) backButton.onClick.RemoveListener(Close);
        // Clearing Active here and in OnDisable stops AnyOpen from reporting a panel that was
        // destroyed or deactivated by other code.
        if (Active == this) Active = null;
    }

    protected virtual void OnDisable()
    {
        if (Active == this) Active = null;
    }

    protected virtual void Update()
    {
        // Only the Active panel reacts, so one Escape press closes just the open panel and no
        // other enabled panel.
        if (closeWithCancel && Active == this && CancelPressed()) Close();
    }

    public void Open(GameObject hideWhileOpen, GameObject returnSelection)
    {
        // A second panel closes the first without restoring the first panel's hidden object or
        // selection. The earlier menu stays hidden until the new panel's own Close restores what
        // was passed to it.
        if (Active != null && Active != this) Active.CloseWithoutReturn();

        hiddenWhileOpen = hideWhileOpen;
        selectOnClose = returnSelection;

        if (hiddenWhileOpen != null) hiddenWhileOpen.SetActive(false);
        gameObject.SetActive(true); // OnEnable: el menú ya está oculto
        Active = this;

        // OnOpened runs before the selection step, so a subclass can prepare its children first.
        // Focus falls back from firstSelected to the back button, and then to nothing.
        OnOpened();
        Select(firstSelected != null ? firstSelected
             : backButton != null ? backButton.gameObject
             : null);
    }

    // Cierre del panel: lo invoca el botón "regresar" (conectado en Awake) o,
    // si closeWithCancel está activo, Esc / botón Este del gamepad en Update.
    public void Close()
    {
        // Calling Close on an inactive panel does nothing, so a second press or a late back click
        // cannot re-show hiddenWhileOpen.
        if (!gameObject.activeSelf) return;
        CloseWithoutReturn();
        if (hiddenWhileOpen != null) hiddenWhileOpen.SetActive(true);
        Select(selectOnClose);
    }

    public void CloseWithoutReturn()
    {
        if (gameObject.activeSelf)
        {
            // OnClosing runs while the panel is still active, before SetActive(false) triggers
            // OnDisable.
            OnClosing();
            gameObject.SetActive(false);
        }
        if (Active == this) Active = null;
    }

    protected virtual void OnOpened()  { }
    protected virtual void OnClosing() { }

    private static void Select(GameObject target)
    {
        if (EventSystem.current == null) return;
        // The selection is cleared first so that reselecting the same object still sends OnSelect.
        // A null or inactive target leaves nothing selected.
        EventSystem.current.SetSelectedGameObject(null);
        if (target != null && target.activeInHierarchy)
            EventSystem.current.SetSelectedGameObject(target);
    }

    private static bool CancelPressed()
    {
        // wasPressedThisFrame counts each press once, even when the key or button is held down.
        bool keyboard = Keyboard.current != null && Keyboard.current.escapeKey.wasPressedThisFrame;
        bool gamepad = Gamepad.current != null && Gamepad.current.buttonEast.wasPressedThisFrame;
        return keyboard || gamepad;
    }
}
