/*
 * Runs in the loading scene. It reads the target scene name from PlayerPrefs and fades the screen
 * in. It then loads that scene asynchronously with activation held back while the progress bar
 * fills, fades out and lets the scene activate.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections;

public class LoadingScreen : MonoBehaviour
{
    public Slider progressBar;
    public Image fadeImage;
    public float fadeDuration = 0.4f;

    void Start()
    {
        // Reset in case the previous scene left time paused; Fade uses unscaled time regardless.
        Time.timeScale = 1;
        StartCoroutine(LoadSceneAsync());
    }

    IEnumerator LoadSceneAsync()
    {
        string SceneName = PlayerPrefs.GetString("SCENE_TO_LOAD");
       
        yield return StartCoroutine(Fade(1f, 0f));

        AsyncOperation operation = SceneManager.LoadSceneAsync(SceneName);
        operation.allowSceneActivation = false;

        while (!operation.isDone)
        {
            // Async loading stops at 0.9 while activation is held back, so progress is rescaled:
            // 0.45 shows as half, and 0.9 fills the bar.
            float progress = Mathf.Clamp01(operation.progress / 0.9f);
            progressBar.value = progress;

            if (operation.progress >= 0.9f && !operation.allowSceneActivation)
            {
                progressBar.value = 1f;
                yield return StartCoroutine(Fade(0f, 1f));
                operation.allowSceneActivation = true;
            }

            yield return null;
        }
    }

    IEnumerator Fade(float from, float to)
    {
        float t = 0f;
        Color c = fadeImage.color;

        while (t < fadeDuration)
        {
            t += Time.unscaledDeltaTime;
            c.a = Mathf.Lerp(from, to, t / fadeDuration);
            fadeImage.color = c;
            yield return null;
        }

        c.a = to;
        fadeImage.color = c;
    }
}
