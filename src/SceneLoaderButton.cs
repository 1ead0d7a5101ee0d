/*
 * Makes a Button go to a named scene through the Loading scene. Awake binds LoadTargetScene to the
 * click. That method resets timeScale, hides an optional pause panel, stores the target under
 * SCENE_TO_LOAD and loads loadingSceneName.
 */
using UnityEngine;
using UnityEngine.UI;  // Para manejar botones UI
using UnityEngine.SceneManagement;  // Para cargar escenas

[RequireComponent(typeof(Button))]  // Asegura que el GameObject tenga un Button
public class SceneLoaderButton : MonoBehaviour
{
    [SerializeField] private string targetSceneName;  // Escena objetivo "final"
    [SerializeField] private GameObject pausePanelToHide; // Para ocultar el panel de pausa al volver al menú
    [SerializeField] private string loadingSceneName = "Loading"; // La escena intermedia para puentear los fade

    private Button button;

    void Awake()
    {
        // RemoveAllListeners clears only listeners added from code, not persistent ones set in the
        // Inspector, so Inspector bindings still run alongside this one.
        button = GetComponent<Button>();

        // Añade el método a la lista de eventos del botón
        if (button != null)
        {
            // Para que no se dupliquen los listeners, primero se quitan todos:
            button.onClick.RemoveAllListeners();

            // Ahora añade solo 1 listener
            button.onClick.AddListener(LoadTargetScene);
        }
    }

    public void LoadTargetScene()
    {
        // An empty name logs a warning pointing at this object and returns before timeScale or the
        // pause panel are touched.
        if (string.IsNullOrEmpty(targetSceneName))
        {
            Debug.LogWarning(
                $"[SceneLoaderButton] Falta asignar el 'Target Scene Name' en el objeto {gameObject.name}.",
                this.gameObject
            );
            return;
        }

        // Si sigue el juego en timeScale 0, pon esto para no quedarte congelado:
        Time.timeScale = 1f;

        // Asegura de que panel de pausa se oculte antes de la transición
        if (pausePanelToHide != null)
            pausePanelToHide.SetActive(false);

        // En vez de cargar targetSceneName directamente:
        PlayerPrefs.SetString("SCENE_TO_LOAD", targetSceneName);
        // Save writes the value to disk at this point. The next scene can read it from PlayerPrefs
        // in memory even without the Save call.
        PlayerPrefs.Save(); // opcional

        // Cargamos la escena "Loading":
        SceneManager.LoadScene(loadingSceneName);
    }

}
