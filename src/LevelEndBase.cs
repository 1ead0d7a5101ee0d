/*
 * Colours the end pad active while the player stands in it. After timeToComplete seconds of
 * continuous stay, it marks the level done in saved progress, then either shows the victory screen
 * or loads the level menu through the loading scene. Leaving early resets the timer and the
 * colour. isLevelCompleted makes completion run only once.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LevelEndBase : MonoBehaviour
{
    [SerializeField] private Color activeColor = Color.green;
    [SerializeField] private Color defaultColor = Color.red;
    [SerializeField] private float emissionIntensity = 2f;
    [SerializeField] private float timeToComplete = 3f;
    
    private float currentTimer = 0f;
    [SerializeField] private Renderer baseRenderer;
    [SerializeField] private Light spotLight;
    private Material baseMaterial;
    private bool isLevelCompleted = false;

    void Awake()
    {
        if (baseRenderer == null)
            baseRenderer = GetComponent<Renderer>();
            
        if (spotLight == null)
            spotLight = GetComponentInChildren<Light>();
            
        if (baseRenderer != null)
        {
            // Reading Renderer.material gives this renderer its own material instance, so the
            // colour changes affect only this pad.
            baseMaterial = baseRenderer.material;
        }
        
        SetBaseColor(defaultColor);
    }

    void OnTriggerStay(Collider other)
    {
        if (other.CompareTag("Player") && !isLevelCompleted)
        {
            SetBaseColor(activeColor);
            
            // Inside OnTriggerStay, Time.deltaTime returns the fixed step, so the sum tracks the
            // physics time spent in the zone.
            currentTimer += Time.deltaTime;
            if (currentTimer >= timeToComplete)
            {
                isLevelCompleted = true;
                UnlockNextLevelInJson();
                
                if (VictoryUI.Instance != null)
                {
                    VictoryUI.Instance.Show();
                }
                else
                {
                    LoadNextScene();
                }
            }
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Player") && !isLevelCompleted)
        {
            currentTimer = 0f;
            SetBaseColor(defaultColor);
        }
    }

    void SetBaseColor(Color targetColor)
    {
        if (spotLight != null)
            spotLight.color = targetColor;
            
        if (baseMaterial != null)
        {
            baseMaterial.color = targetColor;
            
            // Emission must be enabled for _EmissionColor to show. With intensity 2, green (0,1,0)
            // becomes (0,2,0) in RGB.
            baseMaterial.EnableKeyword("_EMISSION");
            Color emissionColor = targetColor * emissionIntensity;
            baseMaterial.SetColor("_EmissionColor", emissionColor);
        }
    }

    void UnlockNextLevelInJson()
    {
        string sceneName = SceneManager.GetActiveScene().name;

        // The first run of digits in the scene name is taken as the level number, and levels are
        // stored at that number minus one. A scene named with 3 marks levels[2] and unlocks
        // levels[3].
        Match match = Regex.Match(sceneName, @"\d+");
        
        if (!match.Success)
        {
            Debug.LogError($"[LevelEndBase] No se encontró ningún número en el nombre de la escena: {sceneName}");
            return;
        }

        int completedSceneNumber = int.Parse(match.Value);
        int completedIndex = completedSceneNumber - 1;
        
        LevelProgressData data = SaveSystem.LoadLevelProgress();
        
        if (data != null && data.levels != null)
        {
            // Missing data or an out-of-range number skips saving without any error.
            if (completedIndex >= 0 && completedIndex < data.levels.Length)
            {
                // Here 2 marks the finished level. A following level at 0 is raised to 1, and one
                // already at 1 or 2 is left as it is.
                data.levels[completedIndex] = 2;
                
                int nextIndex = completedIndex + 1;
                if (nextIndex < data.levels.Length)
                {
                    if (data.levels[nextIndex] == 0)
                    {
                        data.levels[nextIndex] = 1;
                    }
                }
                
                SaveSystem.SaveLevelProgress(data);
                Debug.Log($"[LevelEndBase] Progreso guardado. Nivel {completedSceneNumber} → 2 (Terminado).");
            }
        }
    }

    void CargarConLoading(string escenaDestino)
    {
        // The target scene name is stored in PlayerPrefs under SCENE_TO_LOAD before the Loading
        // scene opens.
        PlayerPrefs.SetString("SCENE_TO_LOAD", escenaDestino);
        SceneManager.LoadScene("Loading");
    }

    void LoadNextScene()
    {
        Debug.Log("¡Nivel Completado! Cargando escena MenuNiveles...");
        CargarConLoading("MenuNiveles");
    }
}
