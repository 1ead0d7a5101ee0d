/*
 * Keeps one persistent game manager that tracks the current GameState, broadcasts changes through
 * a static event, and sets the cursor for each scene. Every scene load is classified by name: the
 * two menu scenes map to their menu states, and the loading scene leaves the state unchanged. Any
 * other scene is treated as a level and switches to Playing. Navigation goes through
 * LoadSceneViaLoading, which stores the destination under a PlayerPrefs key and opens the loading
 * scene, which reads that key back to continue.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Estados posibles del juego.
/// </summary>
public enum GameState
{
    MainMenu,
    LevelSelect,
    Playing,
    Paused,
    GameOver,
    GameWon
}

/// <summary>
/// Singleton central del juego.
/// Sobrevive entre escenas y gestiona el estado global.
/// </summary>
public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Must match the loading scene's name exactly, since it is both loaded by name and recognised
    /// in OnSceneLoaded.
    /// </summary>
    private const string LOADING_SCENE = "Loading";

    public static GameManager Instance { get; private set; }
    public GameState CurrentState { get; private set; }

    /// <summary>
    /// Static, so listeners can subscribe without holding a reference to the instance. It is raised
    /// only when the state actually changes.
    /// </summary>
    public static event System.Action<GameState> OnGameStateChanged;

    // -------------------------------------------------------
    //                        LIFECYCLE
    // -------------------------------------------------------
    private void Awake()
    {
        // The first manager becomes the instance and survives scene changes. Any copy in a later
        // scene destroys itself, so only one manager reacts to scene loads.
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
            return;
        }

        // Estado de arranque al iniciar el juego por primera vez
        Time.timeScale = 1f;
    }

    private void OnEnable()
    {
        // Solo el manager persistente atiende las cargas; una copia ya va a destruirse.
        if (Instance == this) SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private void OnDisable()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    // -------------------------------------------------------
    //                      SCENE HANDLING
    // -------------------------------------------------------
    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // Time scale is reset on every load, so a scene left while paused does not start frozen.
        Time.timeScale = 1f;

        switch (scene.name)
        {
            case "MenuPrincipal":
                SetState(GameState.MainMenu);
                ApplyMenuCursor();
                break;

            case "MenuNiveles":
                SetState(GameState.LevelSelect);
                ApplyMenuCursor();
                break;

            case LOADING_SCENE:
                // La escena de carga no cambia el estado lógico del juego
                ApplyMenuCursor();
                break;

            // Any scene name not listed above counts as a playable level, so a new menu scene
            // needs its own case or the cursor will be hidden and locked there.
            default:
                SetState(GameState.Playing);
                ApplyGameplayCursor();
                break;
        }
    }

    private static void ApplyMenuCursor()
    {
        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.None;
    }

    private static void ApplyGameplayCursor()
    {
        Cursor.visible = false;
        Cursor.lockState = CursorLockMode.Locked;
    }

    // -------------------------------------------------------
    //                        STATE
    // -------------------------------------------------------
    public void SetState(GameState newState)
    {
        // Repeated calls with the same state raise no event and log nothing.
        if (CurrentState == newState)
        {
            return;
        }

        CurrentState = newState;
        OnGameStateChanged?.Invoke(newState);
        Debug.Log($"[GameManager] Estado → {newState}");
    }

    // -------------------------------------------------------
    //                 PUBLIC NAVIGATION METHODS
    // -------------------------------------------------------

    /// <summary>
    /// Reinicia el nivel actual a través de la escena de carga.
    /// </summary>
    public void RestartCurrentLevel()
    {
        Time.timeScale = 1f;
        string currentScene = SceneManager.GetActiveScene().name;
        LoadSceneViaLoading(currentScene);
    }

    /// <summary>
    /// Carga una escena a través de la pantalla Loading.
    /// La escena destino se guarda en PlayerPrefs para que
    /// LoadingScreen pueda recuperarla.
    /// </summary>
    public void LoadSceneViaLoading(string sceneName)
    {
        Time.timeScale = 1f;
        // The destination reaches the loading scene only through this PlayerPrefs key, so both
        // sides must use the same key string.
        PlayerPrefs.SetString("SCENE_TO_LOAD", sceneName);
        SceneManager.LoadScene(LOADING_SCENE);
    }

    /// <summary>
    /// Vuelve al menú de selección de niveles.
    /// </summary>
    public void GoToLevelSelect()
    {
        LoadSceneViaLoading("MenuNiveles");
    }

    /// <summary>
    /// Vuelve al menú principal.
    /// </summary>
    public void GoToMainMenu()
    {
        LoadSceneViaLoading("MenuPrincipal");
    }
}
