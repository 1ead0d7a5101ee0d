/*
 * Pause and cursor manager of a level. It sits above the pause menu, whose PauseUI finds it with
 * GetComponentInParent. Escape or the gamepad's Start pauses: time stops, PauseUI shows its panel,
 * the cursor is freed and the state becomes Paused; pressed again it resumes the game. The key is
 * left alone while the victory panel or a sub-panel is showing, or once the game is over. Restart
 * and the scene buttons go through GameManager's navigation.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class ScreenManager : MonoBehaviour
{
    // Estilos de cursor: visible en menús, oculto y bloqueado al jugar
    public enum CursorStyle
    {
        Visible,
        Gameplay
    }

    public static ScreenManager Instance { get; private set; }
    public bool IsPaused { get; private set; }

    [Header("Pausa")]
    [Tooltip("Menú de pausa; si está vacío se busca entre los hijos")]
    [SerializeField] private PauseUI pauseUI;

    private void Awake()
    {
        Instance = this;
        if (pauseUI == null) pauseUI = GetComponentInChildren<PauseUI>(true);
    }

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    private void Update()
    {
        bool keyboard = Keyboard.current != null && Keyboard.current.escapeKey.wasPressedThisFrame;
        bool gamepad = Gamepad.current != null && Gamepad.current.startButton.wasPressedThisFrame;
        if (!keyboard && !gamepad) return;

        // The victory panel and an open sub-panel keep the key for themselves, and a finished game
        // cannot be paused.
        if (VictoryUI.IsShowing || MenuSubPanel.AnyOpen) return;
        if (GameManager.Instance != null && GameManager.Instance.CurrentState == GameState.GameOver) return;

        if (IsPaused) ResumeGame();
        else PauseGame();
    }

    private void PauseGame()
    {
        IsPaused = true;
        Time.timeScale = 0f;
        if (pauseUI != null) pauseUI.ShowPauseMenu();
        SetCursor(CursorStyle.Visible);
        GameManager.Instance?.SetState(GameState.Paused);
    }

    public void ResumeGame()
    {
        IsPaused = false;
        Time.timeScale = 1f;
        if (pauseUI != null) pauseUI.HidePauseMenu();
        SetCursor(CursorStyle.Gameplay);
        GameManager.Instance?.SetState(GameState.Playing);
    }

    // Las navegaciones pasan por la escena de carga del GameManager
    public void RestartLevel()
    {
        IsPaused = false;
        GameManager.Instance?.RestartCurrentLevel();
    }

    public void GoToLevelSelect()
    {
        IsPaused = false;
        GameManager.Instance?.GoToLevelSelect();
    }

    public void GoToMainMenu()
    {
        IsPaused = false;
        GameManager.Instance?.GoToMainMenu();
    }

    public void SetCursor(CursorStyle style)
    {
        bool visible = style == CursorStyle.Visible;
        Cursor.visible = visible;
        Cursor.lockState = visible ? CursorLockMode.None : CursorLockMode.Locked;
    }
}
