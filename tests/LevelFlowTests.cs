/*
 * Drives whole scenes through EngineHost to check the end-of-level pad, the progress it saves, the
 * victory and game-over screens, the pause menus and the time-scale controls. Each test registers
 * scene builders and loads a level whose builder adds a GameManager and an EventSystem. It then
 * runs frames or sends taps, scrolls and clicks, and reads the active scene, the SCENE_TO_LOAD
 * target, the time scale, the cursor and the saved progress. The builders write into instance
 * fields, and UI components receive their references by name through Fields.
 */
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// Finishing a level, victory, game over and pause, run through small scenes named like the game's.
public class LevelFlowTests
{
    /// <summary>
    /// The builder helpers fill these while the level scene builds, so they are valid only after
    /// Level has loaded it.
    /// </summary>
    private GameObject ship, hud, panel, pausePanel, pauseContent, options;
    private Renderer padRenderer;
    private TextMeshProUGUI levelText, starsText;
    private Button next, retry, select, resume, optionsButton;
    private RectTransform starsBox;

    // Registers the menu scenes (empty) and the level, whose builder adds a GameManager and an
    // EventSystem to what the test builds, then opens the level.
    private static void Level(string level, System.Action build, params string[] more)
    {
        // The menu scenes get empty builders only so that loading them succeeds. The names in more
        // add scenes such as a next level, whose presence the victory tests depend on.
        foreach (var name in new[] { "Loading", "MenuNiveles", "MenuPrincipal" }.Concat(more))
        {
            EngineHost.RegisterScene(name, () => { });
        }
        // The builder runs on every load of the level, so a reload, as in the pause-button loop,
        // makes fresh objects and overwrites the fields.
        EngineHost.RegisterScene(level, () =>
        {
            new GameObject("[Core]").AddComponent<GameManager>();
            new GameObject("EventSystem").AddComponent<EventSystem>();
            build();
        });
        EngineHost.LoadScene(level);
    }

    // The ship tagged Player, standing on the pad's spot; PlayerScore counts 3 stars by default.
    private void Ship(params System.Type[] parts)
    {
        ship = new GameObject("Ship") { tag = "Player" };
        ship.transform.position = new Vector3(0f, 0.5f, 0f);
        ship.AddComponent<Rigidbody>().useGravity = false;
        ship.AddComponent<BoxCollider>();
        ship.AddComponent<PlayerScore>();
        foreach (var t in parts)
        {
            ship.AddComponent(t);
        }
    }

    /// <summary>
    /// A 4 by 1 by 4 trigger centred on the origin. The ship at (0, 0.5, 0) is inside it from the
    /// first frame, and a ship at x = 10 is outside.
    /// </summary>
    private void Pad()
    {
        var go = new GameObject("Pad");
        var box = go.AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.size = new Vector3(4f, 1f, 4f);
        padRenderer = go.AddComponent<MeshRenderer>();
        padRenderer.sharedMaterial = new Material((Shader)null);
        go.AddComponent<LevelEndBase>();
    }

    private void Victory()
    {
        var canvas = EngineHost.UIObject("Canvas");
        hud = EngineHost.UIObject("HUD", canvas.transform);
        panel = EngineHost.UIObject("VictoryPanel", canvas.transform);
        var window = EngineHost.UIObject("Window", panel.transform);
        levelText = Text("Level", window);
        starsText = Text("Stars", window);
        // Star is a template with a Fill child. The test later expects copies named Star_1 to
        // Star_3 under StarsBox, with Fill active on the earned ones.
        starsBox = (RectTransform)EngineHost.UIObject("StarsBox", window.transform).transform;
        var star = EngineHost.UIObject("Star", window.transform);
        EngineHost.UIObject("Fill", star.transform);
        next = Btn("Next", window);
        retry = Btn("Retry", window);
        select = Btn("LevelSelect", window);
        Fields(canvas.AddComponent<VictoryUI>(), "victoryPanel", panel, "window", window.transform,
            "hideOnShow", new[] { hud }, "levelNameText", levelText, "starsCountText", starsText,
            "starsContainer", starsBox, "starTemplate", star.transform,
            "btnNext", next, "btnRetry", retry, "btnLevelSelect", select);
    }

    // ScreenManager above the pause menu: panel > content (five buttons) and the Options sub-panel.
    private void Pause()
    {
        var screen = new GameObject("Screen").AddComponent<ScreenManager>();
        var menu = EngineHost.UIObject("PauseMenu", screen.transform);
        pausePanel = EngineHost.UIObject("PausePanel", menu.transform);
        pauseContent = EngineHost.UIObject("Content", pausePanel.transform);
        resume = Btn("Resume", pauseContent);
        optionsButton = Btn("Options", pauseContent);
        options = EngineHost.UIObject("OptionsPanel", pausePanel.transform);
        var optionsMenu = options.AddComponent<OptionsMenu>();
        Fields(optionsMenu, "backButton", Btn("Back", options));
        // Options starts inactive, the same state the test expects after Escape closes it.
        options.SetActive(false);
        Fields(menu.AddComponent<PauseUI>(), "pausePanel", pausePanel, "pauseContent", pauseContent,
            "btnResume", resume, "btnRestart", Btn("Restart", pauseContent),
            "btnLevelSelect", Btn("LevelSelect", pauseContent), "btnMainMenu", Btn("MainMenu", pauseContent),
            "btnOptions", optionsButton, "optionsMenu", optionsMenu);
    }

    private static Button Btn(string name, GameObject parent) =>
        EngineHost.UIObject(name, parent.transform).AddComponent<Button>();

    private static TextMeshProUGUI Text(string name, GameObject parent) =>
        EngineHost.UIObject(name, parent.transform).AddComponent<TextMeshProUGUI>();

    /// <summary>
    /// Arguments come in name, value pairs, and each name must match a field of the target. An odd
    /// count would throw when the last name reads pairs[i + 1].
    /// </summary>
    private static void Fields(object target, params object[] pairs)
    {
        for (int i = 0; i < pairs.Length; i += 2)
        {
            EngineHost.Set(target, (string)pairs[i], pairs[i + 1]);
        }
    }

    /// <summary>
    /// After any menu choice the game must be on Loading with the target stored, and time must run
    /// at 1 again, since victory and pause both change it.
    /// </summary>
    private static void AssertLoadingTowards(string scene)
    {
        Assert.Equal("Loading", SceneManager.GetActiveScene().name);
        Assert.Equal(scene, PlayerPrefs.GetString("SCENE_TO_LOAD"));
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void ThreeSecondsOnThePadSaveTheLevelAndOpenLevelSelect_LeavingEarlyResets()
    {
        EngineHost.Reset();
        Level("Nivel2", () => { Ship(); Pad(); });
        Material mat = padRenderer.material;
        Assert.Equal(Color.red, mat.color);

        // Two seconds on the pad turn it green with an emission green of 2, but the level is not
        // yet finished.
        EngineHost.RunSeconds(2f);
        Assert.Equal(Color.green, mat.color);
        Assert.Equal(2f, mat.GetColor("_EmissionColor").g);

        // Three frames off the pad reset it to red.
        ship.transform.position = new Vector3(10f, 0.5f, 0f);
        EngineHost.RunFrames(3);
        Assert.Equal(Color.red, mat.color);

        ship.transform.position = new Vector3(0f, 0.5f, 0f);
        // Two seconds after the ship comes back the level is still open and no levels.json exists,
        // so the first two seconds were not carried over.
        EngineHost.RunSeconds(2f);
        Assert.Equal("Nivel2", SceneManager.GetActiveScene().name);
        Assert.False(File.Exists(Path.Combine(EngineHost.DataPath, "levels.json")));

        // At 3.2 s back on the pad the level is saved and LevelSelect loads. With no earlier save,
        // slot 0 is 1, Nivel2's slot 1 is 2 and slot 2 is 1.
        EngineHost.RunSeconds(1.2f);
        AssertLoadingTowards("MenuNiveles");
        Assert.Equal(new[] { 1, 2, 1, 0, 0, 0, 0, 0, 0 }, SaveSystem.LoadLevelProgress().levels);
    }

    [Theory]
    [InlineData("Nivel1", new[] { 2, 2, 1, 0, 0, 0, 0, 0, 0 }, new[] { 2, 2, 1, 0, 0, 0, 0, 0, 0 })]
    [InlineData("Nivel9", new[] { 2, 2, 2, 2, 2, 2, 2, 2, 1 }, new[] { 2, 2, 2, 2, 2, 2, 2, 2, 2 })]
    public void FinishingAReplayedOrTheLastSavedLevelNeverLowersProgress(string level, int[] before, int[] after)
    {
        EngineHost.Reset();
        SaveSystem.SaveLevelProgress(new LevelProgressData { levels = before });
        Level(level, () => { Ship(); Pad(); });

        // 3.2 s covers the 3 needed on the pad. For Nivel1, slot 0 is already 2 and slots 1 and 2
        // stay as they were. For Nivel9, the ninth slot goes from 1 to 2, and there is no further
        // slot to open.
        EngineHost.RunSeconds(3.2f);
        AssertLoadingTowards("MenuNiveles");
        Assert.Equal(after, SaveSystem.LoadLevelProgress().levels);
    }

    [Fact]
    public void VictoryFreezesShipAndTime_ShowsLevelAndStars_NextLoadsViaLoading()
    {
        EngineHost.Reset();
        // Nivel3 is registered so that a next level exists and Next can show.
        Level("Nivel2", () => { Ship(typeof(ShipScaler)); Pad(); Victory(); }, "Nivel3");
        ship.GetComponent<PlayerScore>().AddStars(2);
        var body = ship.GetComponent<Rigidbody>();
        // The small velocity makes the freeze visible: it must be zero once victory shows.
        body.linearVelocity = new Vector3(0.1f, 0f, 0f);
        Assert.False(panel.activeSelf);

        // At 3.2 s the level ends. The panel replaces the HUD, time stops, the scaler is disabled,
        // the state is GameWon and the save marks Nivel2 with 2 and Nivel3 with 1.
        EngineHost.RunSeconds(3.2f);
        Assert.True(panel.activeSelf);
        Assert.False(hud.activeSelf);
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(Vector3.zero, body.linearVelocity);
        Assert.False(ship.GetComponent<ShipScaler>().enabled);
        Assert.Equal(GameState.GameWon, GameManager.Instance.CurrentState);
        Assert.True(Cursor.visible);
        Assert.Equal("Nivel 2", levelText.text);
        Assert.Equal("Estrellas: 2 / 3", starsText.text);
        Assert.True(next.gameObject.activeSelf);
        Assert.Equal(new[] { 2, 1 }, SaveSystem.LoadLevelProgress().levels.Skip(1).Take(2));

        // These 1.5 s pass with Time.timeScale at 0, yet the focus and the star fills still
        // change, so the reveal advances on time that the zero scale does not stop.
        EngineHost.RunSeconds(1.5f);
        Assert.Equal(next.gameObject, EventSystem.current.currentSelectedGameObject);
        // With 2 stars added, only the first two Fill children are active.
        var fills = Enumerable.Range(1, 3).Select(i => starsBox.Find("Star_" + i).Find("Fill").gameObject.activeSelf);
        Assert.Equal(new[] { true, true, false }, fills);

        // EngineHost.Click reaches onClick through Button's pointer handler, and one frame later
        // the load has run.
        EngineHost.Click(next.gameObject);
        EngineHost.RunFrames(1);
        AssertLoadingTowards("Nivel3");
    }

    [Theory]
    [InlineData("Nivel3", "Nivel4", "Retry", "Nivel3")]        // past lastLevel, though Nivel4 exists
    [InlineData("Nivel2", "Nivel9", "LevelSelect", "MenuNiveles")] // Nivel3 is not in the build
    public void VictoryWithoutANextLevelHidesNextAndFocusesRetry(string level, string other, string button, string target)
    {
        EngineHost.Reset();
        Level(level, () => { Ship(); Victory(); }, other);
        // Show is called directly, so this level needs no pad.
        VictoryUI.Instance.Show();

        // Half a second lets the panel open and place the focus, and with Next hidden it goes to
        // Retry.
        EngineHost.RunSeconds(0.5f);
        Assert.True(panel.activeSelf);
        Assert.False(next.gameObject.activeSelf);
        Assert.Equal(retry.gameObject, EventSystem.current.currentSelectedGameObject);

        EngineHost.Click((button == "Retry" ? retry : select).gameObject);
        EngineHost.RunFrames(1);
        AssertLoadingTowards(target);
    }

    [Fact]
    public void DeathShowsGameOverWithStarsAndFreeCursor_RetryReloadsViaLoading()
    {
        EngineHost.Reset();
        Level("Nivel1", () =>
        {
            Ship(typeof(PlayerHealth));
            var canvas = EngineHost.UIObject("Canvas");
            hud = EngineHost.UIObject("HUD", canvas.transform);
            panel = EngineHost.UIObject("GameOverPanel", canvas.transform);
            starsText = Text("Result", panel);
            retry = Btn("Retry", panel);
            // A click on Retry reaches RestartLevel only through this listener, which the test
            // adds.
            retry.onClick.AddListener(retry.gameObject.AddComponent<RetryButton>().RestartLevel);
            Fields(canvas.AddComponent<GameOverUI>(), "gameOverPanel", panel, "panelToHide", hud, "starsResultText", starsText);
        });
        EngineHost.RunFrames(1);
        Assert.False(panel.activeSelf);
        Assert.False(Cursor.visible);

        ship.GetComponent<PlayerScore>().AddStars(1);
        // 500 damage is well past the 100 health the hazard tests start from. One frame later the
        // panel must show the star count as 1 / 3.
        ship.GetComponent<PlayerHealth>().TakeDamage(500f);
        EngineHost.RunFrames(1);
        Assert.True(panel.activeSelf);
        Assert.False(hud.activeSelf);
        Assert.Equal("1 / 3", starsText.text);
        Assert.True(Cursor.visible);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);

        EngineHost.Click(retry.gameObject);
        EngineHost.RunFrames(1);
        AssertLoadingTowards("Nivel1");
    }

    [Fact]
    public void EscapePausesAndResumes_ButtonsWork_ShipIgnoresShrinkWhilePaused()
    {
        EngineHost.Reset();
        Level("Nivel1", () => { Ship(typeof(ShipScaler)); Pause(); });
        var scaler = ship.GetComponent<ShipScaler>();
        EngineHost.RunFrames(1);
        Assert.False(pausePanel.activeSelf);

        // Pausing stops time, shows the panel, frees the cursor, sets Paused and focuses Resume.
        EngineHost.Tap("escape");
        Assert.True(ScreenManager.Instance.IsPaused);
        Assert.Equal(0f, Time.timeScale);
        Assert.True(pausePanel.activeSelf);
        Assert.True(Cursor.visible);
        Assert.Equal(GameState.Paused, GameManager.Instance.CurrentState);
        Assert.Equal(resume.gameObject, EventSystem.current.currentSelectedGameObject);

        // Space does not shrink the ship while paused, but the same tap after resuming does.
        EngineHost.Tap("space");
        Assert.False(scaler.IsSmall);

        // Options hides the pause buttons; Escape then closes Options only.
        EngineHost.Click(optionsButton.gameObject);
        Assert.True(options.activeSelf);
        Assert.False(pauseContent.activeSelf);
        // With Options open, Escape closes only Options and brings back the pause buttons, and the
        // game stays paused.
        EngineHost.Tap("escape");
        Assert.False(options.activeSelf);
        Assert.True(pauseContent.activeSelf);
        Assert.True(ScreenManager.Instance.IsPaused);

        EngineHost.Click(resume.gameObject);
        Assert.False(ScreenManager.Instance.IsPaused);
        Assert.Equal(1f, Time.timeScale);
        Assert.False(pausePanel.activeSelf);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.Equal(GameState.Playing, GameManager.Instance.CurrentState);
        EngineHost.Tap("space");
        Assert.True(scaler.IsSmall);

        // Two Escape taps in a row pause and then resume, leaving the time scale at 1.
        EngineHost.Tap("escape");
        Assert.True(ScreenManager.Instance.IsPaused);
        EngineHost.Tap("escape");
        Assert.False(ScreenManager.Instance.IsPaused);
        Assert.Equal(1f, Time.timeScale);

        // Each round reloads Nivel1 to get a fresh pause menu, pauses it with Escape and clicks a
        // button found by name under Content.
        foreach (var (button, target) in new[] { ("Restart", "Nivel1"), ("LevelSelect", "MenuNiveles"), ("MainMenu", "MenuPrincipal") })
        {
            EngineHost.LoadScene("Nivel1");
            EngineHost.Tap("escape");
            EngineHost.Click(pauseContent.transform.Find(button).gameObject);
            EngineHost.RunFrames(1);
            AssertLoadingTowards(target);
        }
    }

    [Theory]
    [InlineData(true)]  // victory panel showing
    [InlineData(false)] // ship destroyed: game over
    public void EscapeIsIgnoredOverTheVictoryPanelAndAfterGameOver(bool won)
    {
        EngineHost.Reset();
        Level("Nivel1", () => { Ship(typeof(PlayerHealth)); Victory(); Pause(); });
        EngineHost.RunFrames(1);
        if (won)
        {
            VictoryUI.Instance.Show();
        }
        else
        {
            ship.GetComponent<PlayerHealth>().TakeDamage(500f);
        }
        // The scale is taken after victory or game over has set it, and Escape must leave it
        // unchanged.
        float scale = Time.timeScale;

        EngineHost.Tap("escape");
        Assert.False(ScreenManager.Instance.IsPaused);
        Assert.False(pausePanel.activeSelf);
        Assert.Equal(scale, Time.timeScale);
        Assert.Equal(won ? GameState.GameWon : GameState.GameOver, GameManager.Instance.CurrentState);
    }

    [Fact]
    public void SimplePauseSlowsTimeAndBlurs_WheelStepsTimeScale()
    {
        EngineHost.Reset();
        GameObject slowPanel = null;
        TextMeshProUGUI label = null;
        // The test keeps the DepthOfField it puts in the profile, so it can read active and the
        // override flags directly.
        var dof = new DepthOfField();
        EngineHost.RegisterScene("Nivel1", () =>
        {
            slowPanel = EngineHost.UIObject("PausePanel");
            var volume = new GameObject("Volume").AddComponent<Volume>();
            volume.profile = new VolumeProfile();
            volume.profile.components.Add(dof);
            Fields(new GameObject("Pause").AddComponent<SimplePause>(), "pausePanel", slowPanel, "globalVolume", volume);
            label = EngineHost.UIObject("TimeScale").AddComponent<TextMeshProUGUI>();
            label.gameObject.AddComponent<AdjustTimeScale>();
        });
        EngineHost.LoadScene("Nivel1");
        EngineHost.RunFrames(1);
        Assert.False(slowPanel.activeSelf);
        Assert.False(dof.active);

        // Escape slows time to 0.1 instead of stopping it, and the fixed step shrinks with it:
        // 0.02 × 0.1 = 0.002.
        EngineHost.Tap("escape");
        Assert.Equal(0.1f, Time.timeScale);
        Assert.Equal(0.002f, Time.fixedDeltaTime, 6);
        Assert.True(slowPanel.activeSelf);
        Assert.True(dof.active && dof.mode.overrideState && dof.focusDistance.overrideState);

        EngineHost.Tap("escape");
        Assert.Equal(1f, Time.timeScale);
        Assert.False(slowPanel.activeSelf);
        Assert.False(dof.active);

        // One notch down lowers the scale by 0.1 to 0.9. The fixed step follows at 0.02 × 0.9 =
        // 0.018, and the label prints the new value.
        EngineHost.Scroll(-1f);
        EngineHost.RunFrames(1);
        Assert.Equal(0.9f, Time.timeScale, 4);
        Assert.Equal(0.018f, Time.fixedDeltaTime, 5);
        Assert.Equal("Time Scale : 0.9", label.text);

        // Twelve notches from 0.9 would reach -0.3, so the result shows the floor at 0.1.
        for (int i = 0; i < 12; i++)
        {
            EngineHost.Scroll(-1f);
            EngineHost.RunFrames(1);
        }
        // Down to 0.1 and no lower.
        Assert.Equal(0.1f, Time.timeScale, 3);

        // Twelve notches up from 0.1 would pass 1.3, but the scale stops at 1, and the label shows
        // it without decimals.
        for (int i = 0; i < 12; i++)
        {
            EngineHost.Scroll(1f);
            EngineHost.RunFrames(1);
        }
        Assert.InRange(Time.timeScale, 0.99f, 1.01f);
        Assert.Equal("Time Scale : 1", label.text);
    }
}
