/*
 * Front end for the pause menu. Awake finds a ScreenManager in a parent when none is assigned and
 * wires the five buttons, and Start hides the panel. Other code calls ShowPauseMenu and
 * HidePauseMenu to toggle it. Resume, restart and the scene buttons only forward to ScreenManager.
 * The options button opens OptionsMenu over pauseContent.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PauseUI : MonoBehaviour
{
    // ------------------------------------------------------------------
    // ARQUITECTURA (encabezado)
    // ------------------------------------------------------------------
    // Conecta los botones del pausePanel con el ScreenManager (pauseManager)
    // que gestiona reanudar, reiniciar y los cambios de escena, y abre el
    // panel de Opciones dentro de la pausa ocultando el contenido de pausa
    // mientras está abierto.
    // ------------------------------------------------------------------

    [SerializeField] private GameObject pausePanel;
    [SerializeField] private Button btnResume;
    [SerializeField] private Button btnRestart;
    [SerializeField] private Button btnLevelSelect;
    [SerializeField] private Button btnMainMenu;
    [SerializeField] private Button btnOptions;
    [SerializeField] private GameObject pauseContent;
    [SerializeField] private OptionsMenu optionsMenu;
    [SerializeField] private ScreenManager pauseManager;

    private void Awake()
    {
        // El manager vive en el ancestro si no se asigna por Inspector
        if (pauseManager == null)
        {
            // GetComponentInParent also checks this object itself. If nothing is found, every
            // forwarding handler does nothing because of the null-conditional calls.
            pauseManager = GetComponentInParent<ScreenManager>();
        }
        btnResume?.onClick.AddListener(OnResumeClicked);
        btnRestart?.onClick.AddListener(OnRestartClicked);
        btnLevelSelect?.onClick.AddListener(OnLevelSelectClicked);
        btnMainMenu?.onClick.AddListener(OnMainMenuClicked);
        btnOptions?.onClick.AddListener(OnOptionsClicked);
    }

    private void Start()
    {
        // Hiding in Start means the panel begins hidden even if the scene was saved with it
        // active.
        HidePauseMenu();
    }

    private void OnDestroy()
    {
        btnResume?.onClick.RemoveListener(OnResumeClicked);
        btnRestart?.onClick.RemoveListener(OnRestartClicked);
        btnLevelSelect?.onClick.RemoveListener(OnLevelSelectClicked);
        btnMainMenu?.onClick.RemoveListener(OnMainMenuClicked);
        btnOptions?.onClick.RemoveListener(OnOptionsClicked);
    }

    //SE DEBE DE PONER ESTOS METODOS PUBLICOS AQUI PARA PODER USARLOS EN EL MANEJO DE LA PAUSA
    //DE CADA NIVEL DE MINI JUEGOS.
    public void ShowPauseMenu()
    {
        pausePanel?.SetActive(true);
        // pauseContent is re-enabled in case Options left it hidden. Focus moves to Resume so
        // keyboard and gamepad navigation work at once.
        pauseContent?.SetActive(true);
        FocusResumeButton();
    }

    //Oculta la pausa (cerrando también Opciones si estaba abierto)
    public void HidePauseMenu()
    {
        // Options closes without restoring the selection because the whole panel is about to hide.
        // pauseContent is turned back on so the next ShowPauseMenu starts from the main pause
        // buttons.
        optionsMenu?.CloseWithoutReturn();
        pauseContent?.SetActive(true);
        pausePanel?.SetActive(false);
        ClearSelectionIfInsidePanel();
    }

    private void FocusResumeButton()
    {
        if (btnResume == null || EventSystem.current == null) return;
        EventSystem.current.SetSelectedGameObject(btnResume.gameObject);
    }

    // Evita que la selección quede en un botón del panel ya oculto
    private void ClearSelectionIfInsidePanel()
    {
        if (EventSystem.current == null || pausePanel == null) return;
        GameObject selected = EventSystem.current.currentSelectedGameObject;
        // Only a selection inside the pause panel is cleared, so focus elsewhere in the scene is
        // left alone.
        if (selected != null && selected.transform.IsChildOf(pausePanel.transform))
        {
            EventSystem.current.SetSelectedGameObject(null);
        }
    }

    private void OnResumeClicked()
    {
        pauseManager?.ResumeGame();
    }

    private void OnRestartClicked()
    {
        pauseManager?.RestartLevel();
    }

    private void OnLevelSelectClicked()
    {
        pauseManager?.GoToLevelSelect();
    }

    private void OnMainMenuClicked()
    {
        pauseManager?.GoToMainMenu();
    }

    private void OnOptionsClicked()
    {
        // Options hides pauseContent while it is open. Its Close shows pauseContent again and
        // selects btnOptions.
        optionsMenu?.Open(pauseContent, btnOptions != null ? btnOptions.gameObject : null);
    }
}
