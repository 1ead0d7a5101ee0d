/*
 * Restarts the active scene through a loading scene: it stores the current scene name in
 * PlayerPrefs under SCENE_TO_LOAD, then loads loadingSceneName.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class RetryButton : MonoBehaviour
{
    [SerializeField] private string loadingSceneName = "Loading";

    public void RestartLevel()
    {
        // Time scale survives scene loads, so it is reset to 1 first.
        Time.timeScale = 1;
        string currentScene = SceneManager.GetActiveScene().name;
        CargarConLoading(currentScene);
    }

    private void CargarConLoading(string escenaDestino)
    {
        PlayerPrefs.SetString("SCENE_TO_LOAD", escenaDestino);
        PlayerPrefs.Save();
        SceneManager.LoadScene(loadingSceneName);
    }
}
