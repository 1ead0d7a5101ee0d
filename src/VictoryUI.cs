/*
 * Shows the level-complete panel at most once per scene load. Show reads the player's star score,
 * freezes the ship, pauses time, hides other UI, works out the next level from the scene name and
 * builds one star per total star. RevealRoutine then scales the window in, selects a button and
 * pops the collected stars one by one. It runs on unscaled time because the time scale is zero.
 * All three buttons restore the time scale and load their scene through the loading scene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine.SceneManagement;

public class VictoryUI : MonoBehaviour
{
    [SerializeField] private GameObject victoryPanel;
    [SerializeField] private RectTransform window;
    [SerializeField] private GameObject[] hideOnShow;

    [Header("Datos")]
    [SerializeField] private TMP_Text levelNameText;
    [SerializeField] private TMP_Text starsCountText;

    [Header("Estrellas")]
    [SerializeField] private RectTransform starsContainer;
    [SerializeField] private RectTransform starTemplate;
    [SerializeField] private float firstStarDelay = 0.45f;
    [SerializeField] private float starInterval = 0.35f;
    [SerializeField] private AudioClip starClip;
    [SerializeField] private AudioClip victoryClip;

    [Header("Botones")]
    [SerializeField] private Button btnNext;
    [SerializeField] private Button btnRetry;
    [SerializeField] private Button btnLevelSelect;

    [Header("Niveles")]
    [SerializeField] private string levelScenePrefix = "Nivel";
    /// <summary>
    /// Highest level number; finishing this level or any higher one hides the Next button.
    /// </summary>
    [SerializeField] private int lastLevel = 3;

    /// <summary>
    /// Set in Awake and cleared in OnDestroy only if it still points here; IsShowing lets other
    /// code ask whether the panel is up.
    /// </summary>
    public static VictoryUI Instance { get; private set; }
    public static bool IsShowing => Instance != null && Instance.shown;

    private bool shown;
    private string nextLevelScene;
    private readonly System.Collections.Generic.List<RectTransform> starFills
        = new System.Collections.Generic.List<RectTransform>();

    private void Awake()
    {
        Instance = this;
        if (victoryPanel != null) victoryPanel.SetActive(false);
        if (starTemplate != null) starTemplate.gameObject.SetActive(false);

        if (btnNext != null) btnNext.onClick.AddListener(GoToNextLevel);
        if (btnRetry != null) btnRetry.onClick.AddListener(Retry);
        if (btnLevelSelect != null) btnLevelSelect.onClick.AddListener(GoToLevelSelect);
    }

    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }

    public void Show()
    {
        // The shown flag turns later calls into no-ops, so the panel, stars and sounds are set up
        // only once.
        if (shown || victoryPanel == null) return;
        shown = true;

        var player = GameObject.FindWithTag("Player");
        var score = player != null ? player.GetComponent<PlayerScore>() : null;
        int collected = score != null ? score.CurrentStars : 0;
        // Without a PlayerScore, the panel shows 0 of 3.
        int total = score != null ? score.TotalStars : 3;

        FreezePlayer(player);

        GameManager.Instance?.SetState(GameState.GameWon);
        // Freezes scaled time; everything after this must use unscaled time or realtime waits.
        Time.timeScale = 0f;

        if (ScreenManager.Instance != null)
        {
            ScreenManager.Instance.SetCursor(ScreenManager.CursorStyle.Visible);
        }
        else
        {
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
        }

        foreach (var h in hideOnShow)
        {
            if (h != null) h.SetActive(false);
        }

        string scene = SceneManager.GetActiveScene().name;
        int levelNumber = ParseLevelNumber(scene);
        // For example, scene Nivel2 parses to 2 and, with lastLevel 3, resolves to Nivel3 if that
        // scene is in the build; Nivel3 resolves to null.
        nextLevelScene = ResolveNextLevel(levelNumber);

        if (levelNameText != null)
        {
            // A scene name without digits is shown as it stands.
            levelNameText.text = levelNumber > 0 ? $"Nivel {levelNumber}" : scene;
        }
        if (starsCountText != null)
        {
            starsCountText.text = $"Estrellas: {collected} / {total}";
        }

        if (btnNext != null)
        {
            btnNext.gameObject.SetActive(nextLevelScene != null);
        }
        BuildStars(total);
        // Moving the panel to the last sibling draws it above the other UI under the same parent.
        victoryPanel.transform.SetAsLastSibling();
        victoryPanel.SetActive(true);

        if (victoryClip != null)
        {
            AudioManager.Instance?.PlaySFX(victoryClip);
        }
        StartCoroutine(RevealRoutine(collected));
    }

    private IEnumerator RevealRoutine(int collected)
    {
        if (window != null)
        {
            const float windowTime = 0.3f;
            float wt = 0f;
            while (wt < windowTime)
            {
                wt += Time.unscaledDeltaTime;
                // The window grows from 0.8 to 1 with a slight overshoot, reaching about 1.02
                // halfway through.
                window.localScale = Vector3.one * EaseOutBack(Mathf.Clamp01(wt / windowTime), 0.8f);
                yield return null;
            }
            window.localScale = Vector3.one;
        }

        // Focus is set only after the window animation, so keyboard or gamepad input lands on a
        // visible button.
        SelectFirstButton();
        yield return new WaitForSecondsRealtime(firstStarDelay);

        // Reveals the smaller of the fills found and the stars collected. Each pop runs as its own
        // coroutine, so the next one can start after starInterval.
        for (int i = 0; i < starFills.Count && i < collected; i++)
        {
            StartCoroutine(PopStar(starFills[i]));
            if (starClip != null)
            {
                AudioManager.Instance?.PlaySFX(starClip);
            }
            yield return new WaitForSecondsRealtime(starInterval);
        }
    }

    private static IEnumerator PopStar(RectTransform star)
    {
        star.gameObject.SetActive(true);
        const float FULL_TIME = 0.35f;
        float t = 0f;
        while (t < FULL_TIME)
        {
            t += Time.unscaledDeltaTime;
            float k = Mathf.Clamp01(t / FULL_TIME);
            star.localScale = Vector3.one * EaseOutBack(k, 0f);
            star.localRotation = Quaternion.Euler(0f, 0f, Mathf.Lerp(-35f, 0f, k));
            yield return null;
        }
        star.localScale = Vector3.one;
        star.localRotation = Quaternion.identity;
    }

    private static float EaseOutBack(float k, float from) {
        const float c1 = 1.70158f, c3 = c1 + 1f;
        // s is 0 at k = 0 and 1 at k = 1 but exceeds 1 in between, about 1.088 at k = 0.5;
        // LerpUnclamped keeps that overshoot.
        float s = 1f + c3 * (k - 1f) * (k - 1f) * (k - 1f) + c1 * (k - 1f) * (k - 1f);
        return Mathf.LerpUnclamped(from, 1f, s);
    }

    private void BuildStars(int total)
    {
        starFills.Clear();
        if (starsContainer == null || starTemplate == null) return;

        for (int i = 0; i < total; i++)
        {
            RectTransform star = Instantiate(starTemplate, starsContainer);
            star.name = "Star_" + (i + 1);
            star.gameObject.SetActive(true);
            // Only stars with a child named Fill can be revealed; that child starts hidden, and
            // PopStar turns it on.
            Transform fill = star.Find("Fill");
            if (fill != null)
            {
                fill.gameObject.SetActive(false);    
                starFills.Add(fill as RectTransform);
            }
        }
    }

    private void SelectFirstButton()
    {
        if (EventSystem.current == null) return;
        // Falls back to Retry when Next was hidden because there is no next level.
        Button start = (btnNext != null && btnNext.gameObject.activeInHierarchy)
            ? btnNext : btnRetry;
        if (start != null)
        {
            EventSystem.current.SetSelectedGameObject(start.gameObject);
        }
    }

    private static void FreezePlayer(GameObject player)
    {
        if (player == null) return;

        var controllers = new MonoBehaviour[]
        {
            player.GetComponent<ShipController>(),
            player.GetComponent<DashPowerUp>(),
            player.GetComponent<ShipScaler>()
        };
        foreach (var controller in controllers)
        {
            // Disabling the movement scripts and zeroing the velocity stops the ship; kinematic
            // bodies are left untouched.
            if (controller != null) controller.enabled = false;
        }

        var body = player.GetComponent<Rigidbody>();
        if (body != null && !body.isKinematic) body.linearVelocity = Vector3.zero;

        foreach (var source in player.GetComponentsInChildren<AudioSource>())
        {
            // Sources are paused rather than stopped, so engine or loop sounds do not keep playing
            // over the panel.
            source.Pause();
        }
    }

    private int ParseLevelNumber(string sceneName) {
        // Takes the first run of digits anywhere in the name; a name without digits gives 0.
        var m = Regex.Match(sceneName, @"\d+");
        return m.Success ? int.Parse(m.Value) : 0;
    }

    private string ResolveNextLevel(int current) {
        if (current <= 0 || current >= lastLevel) return null;
        string candidate = levelScenePrefix + (current + 1);
        // Returns null, which hides Next, when the candidate scene is not in the build.
        return Application.CanStreamedLevelBeLoaded(candidate) ? candidate : null;
    }

    private void GoToNextLevel()
    {
        if (nextLevelScene != null)
        {
            LoadViaLoading(nextLevelScene);
        }
    }

    private void Retry()
    {
        LoadViaLoading(SceneManager.GetActiveScene().name);
    }
    private void GoToLevelSelect()
    {
        LoadViaLoading("MenuNiveles");
    }

    private static void LoadViaLoading(string scene)
    {
        // Restored before loading because Show set it to zero.
        Time.timeScale = 1f;
        if (GameManager.Instance != null)
        {
            GameManager.Instance.LoadSceneViaLoading(scene);
        }
        else
        {
            // Used when no GameManager exists: the loading scene reads this key to learn what to
            // load.
            PlayerPrefs.SetString("SCENE_TO_LOAD", scene);
            SceneManager.LoadScene("Loading");
        }
    }
}
