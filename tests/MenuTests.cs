/*
 * Exercises the game's menu flow end to end under xUnit. Each test calls EngineHost.Reset,
 * registers scenes as builder lambdas that create UI objects and wire the scripts' fields, loads a
 * scene, then advances frames or seconds and feeds pointer, key and gamepad input. The builders
 * record every object they create in a shared name map, so assertions look parts up by name after
 * each load, and the mixer field points at the mixer of the most recent Audio call. Buttons that
 * change scene are expected to go through the Loading scene, carrying the target in the
 * SCENE_TO_LOAD player pref. Progress and volume tests also check files under EngineHost.DataPath.
 */
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class MenuTests
{
    // Objects the scene builders made, by name; a reload replaces them.
    private readonly Dictionary<string, GameObject> o = new Dictionary<string, GameObject>();
    /// <summary>
    /// The unselected and selected looks are told apart by reference, so assertions use Assert.Same
    /// on fontSharedMaterial rather than comparing properties.
    /// </summary>
    private readonly Material normal = new Material(EngineHost.Shader("TMP/Normal"));
    private readonly Material glow = new Material(EngineHost.Shader("TMP/Glow"));
    /// <summary>
    /// Two short effect clips and two long music clips; tests compare clips by identity to tell
    /// which one a source played or holds.
    /// </summary>
    private readonly AudioClip hover = EngineHost.Clip("hover", 0.2f);
    private readonly AudioClip click = EngineHost.Clip("click", 0.2f);
    private readonly AudioClip menuMusic = EngineHost.Clip("menu", 60f);
    private readonly AudioClip gameMusic = EngineHost.Clip("game", 60f);
    /// <summary>
    /// Overwritten by every Audio call, so after a second scene builds its own audio object this
    /// holds the newer mixer; tests that need the first one copy it out before loading again.
    /// </summary>
    private AudioMixer mixer;

    /// <summary>
    /// Creates a UI object under the optional parent, sets its active state and stores it in the
    /// map under the given name. Names such as "Button - Jugar/Text" are only map keys; the parent
    /// argument is what builds the hierarchy.
    /// </summary>
    private GameObject UI(string name, GameObject parent = null, bool active = true)
    {
        var go = EngineHost.UIObject(name, parent != null ? parent.transform : null);
        go.SetActive(active);
        return o[name] = go;
    }

    private static void Scenes(params string[] names)
    {
        // Registers scenes with empty builders, for names that only need to exist as load targets.
        foreach (string n in names) EngineHost.RegisterScene(n, () => { });
    }

    private static string Active => SceneManager.GetActiveScene().name;
    private static GameObject Selected => EventSystem.current.currentSelectedGameObject;

    private float MixerDb(string parameter)
    {
        // Fails the test if the mixer has no exposed parameter of that name, so a misspelt
        // parameter cannot pass as a zero reading.
        Assert.True(mixer.GetFloat(parameter, out float db));
        return db;
    }

    // The [Core] audio object as the prefab holds it: a mixer with Music and SFX groups, two music
    // sources for the crossfade and its own source for effects.
    private AudioManager Audio()
    {
        // Three groups with Music and SFX under Master, and three exposed volume parameters that
        // MixerDb reads back.
        mixer = EngineHost.Mixer(new[] { "Master", "Master/Music", "Master/SFX" }, "MasterVol", "MusicVol", "SFXVol");
        var go = new GameObject("[Audio]");
        var audio = go.AddComponent<AudioManager>();
        var m1 = new GameObject("Music1").AddComponent<AudioSource>();
        var m2 = new GameObject("Music2").AddComponent<AudioSource>();
        m1.transform.SetParent(go.transform);
        m2.transform.SetParent(go.transform);
        EngineHost.Set(audio, "audioMixer", mixer);
        EngineHost.Set(audio, "musicSource1", m1);
        EngineHost.Set(audio, "musicSource2", m2);
        // The effects source is read from the [Audio] object itself, so tests find it later
        // through AudioManager.Instance.GetComponent<AudioSource>().
        EngineHost.Set(audio, "sfxSource", go.GetComponent<AudioSource>());
        EngineHost.Set(audio, "menuMusicClip", menuMusic);
        EngineHost.Set(audio, "gameplayMusicClip", gameMusic);
        return audio;
    }

    /// <summary>
    /// Builds a BotonEspacial with its own AudioSource, a text child and an inactive rocket child.
    /// Passing first marks the button to select itself at start.
    /// </summary>
    private BotonEspacial Boton(string name, GameObject parent, bool first = false)
    {
        var go = UI(name, parent);
        go.AddComponent<AudioSource>();
        var b = go.AddComponent<BotonEspacial>();
        b.seleccionarAlInicio = first;
        b.miTexto = UI(name + "/Text", go).AddComponent<TextMeshProUGUI>();
        b.miCohete = UI(name + "/Rocket", go, false);
        b.matNoSelect = normal;
        b.matSelect = glow;
        b.clipHover = hover;
        b.clipClick = click;
        return b;
    }

    /// <summary>
    /// The clips played as one-shots on the object's own AudioSource, in order, as the engine host
    /// records them.
    /// </summary>
    private static IReadOnlyList<AudioClip> Shots(GameObject go) => go.GetComponent<AudioSource>().playedOneShots;

    [Fact]
    public void LoadingScreenFadesInFillsTheBarFadesOutAndOpensTheScene()
    {
        // Time scale starts at 0 so the final check proves the loading screen itself puts it back
        // to 1.
        EngineHost.Reset();
        Slider bar = null;
        Image fade = null;
        EngineHost.RegisterScene("Loading", () =>
        {
            var screen = UI("Canvas").AddComponent<LoadingScreen>();
            screen.progressBar = bar = UI("Bar").AddComponent<Slider>();
            screen.fadeImage = fade = UI("Fade").AddComponent<Image>();
            // Fade starts fully black; the first recorded frame must already show it easing toward
            // transparent.
            fade.color = Color.black;
        });
        EngineHost.RegisterScene("Nivel2", () => new GameObject("Ship"));
        PlayerPrefs.SetString("SCENE_TO_LOAD", "Nivel2");
        Time.timeScale = 0f;

        EngineHost.LoadScene("Loading");
        var seen = new List<(float bar, float alpha)>();
        // Samples the bar value and fade alpha once per frame until the active scene changes,
        // capped at 200 frames so a stuck load fails the assertions instead of looping forever.
        for (int i = 0; i < 200 && Active == "Loading"; i++)
        {
            EngineHost.RunFrames(1);
            seen.Add((bar.value, fade.color.a));
        }

        Assert.Equal(1f, Time.timeScale);
        Assert.Equal("Nivel2", Active);
        // Fades in from black before anything fills.
        Assert.InRange(seen[0].alpha, 0.9f, 0.99f);
        Assert.Equal(0f, seen[0].bar);
        // First frame with any progress; the fade must be fully clear by then, so filling never
        // overlaps the fade-in.
        int filling = seen.FindIndex(s => s.bar > 0f);
        Assert.Equal(0f, seen[filling].alpha);
        // The bar fills in steps while the scene loads, and only then does the screen fade out.
        Assert.Contains(seen, s => s.bar > 0.2f && s.bar < 0.8f && s.alpha == 0f);
        for (int i = 1; i < seen.Count; i++) Assert.True(seen[i].bar >= seen[i - 1].bar);
        // Searches from the first filling frame for the fade-out; the bar must read exactly 1 when
        // it starts, and the last sample before the switch is fully black.
        int fadingOut = seen.FindIndex(filling, s => s.alpha > 0f);
        Assert.Equal(1f, seen[fadingOut].bar);
        Assert.Equal(1f, seen[seen.Count - 1].alpha);
    }

    [Fact]
    public void MainMenuButtonsHighlightOnHoverOpenPanelsLoadResumeAndQuit()
    {
        EngineHost.Reset();
        Scenes("Loading");
        EngineHost.RegisterScene("MenuPrincipal", () =>
        {
            UI("EventSystem").AddComponent<EventSystem>();
            var menu = UI("Menu");
            Boton("Button - Jugar", menu, true);
            // Each panel starts inactive and is wired as the button's destination; the next line
            // gives every button the menu as the panel to hide.
            Boton("Button - Opciones", menu).panelDestino = UI("Options", null, false).AddComponent<OptionsMenu>();
            Boton("Button - Creditos", menu).panelDestino = UI("Credits", null, false).AddComponent<CreditsMenu>();
            Boton("Button - Salir", menu);
            foreach (var b in menu.GetComponentsInChildren<BotonEspacial>()) b.panelMenu = menu;
        });
        EngineHost.RegisterScene("Nivel1", () =>
        {
            UI("EventSystem").AddComponent<EventSystem>();
            Audio();
            var pause = UI("Pause");
            // ScreenManager is what Escape talks to in this scene: it shows the Pause panel and
            // sets the time scale.
            UI("Manager").AddComponent<ScreenManager>();
            Boton("Btn_Resume", pause);
            var toLevels = UI("Btn_Levels", pause);
            toLevels.AddComponent<Button>();   // before the scripts, as on a UI button: its click hides the panel first
            var feedback = toLevels.AddComponent<UIButtonFeedback>();
            // UIButtonFeedback and SceneLoaderButton take their references through EngineHost.Set
            // rather than public fields.
            EngineHost.Set(feedback, "label", UI("Btn_Levels/Text", toLevels).AddComponent<TextMeshProUGUI>());
            EngineHost.Set(feedback, "normalMaterial", normal);
            EngineHost.Set(feedback, "selectedMaterial", glow);
            EngineHost.Set(feedback, "selectionIcon", UI("Btn_Levels/Icon", toLevels, false));
            EngineHost.Set(feedback, "hoverClip", hover);
            EngineHost.Set(feedback, "clickClip", click);
            var loader = toLevels.AddComponent<SceneLoaderButton>();
            EngineHost.Set(loader, "targetSceneName", "MenuNiveles");
            EngineHost.Set(loader, "pausePanelToHide", pause);
            // MainMenuViewButton is the back arrow: a text child and an Image whose alpha the test
            // watches.
            var back = UI("Back").AddComponent<MainMenuViewButton>();
            back.textObject = UI("Back/Text", back.gameObject);
            back.textObject.AddComponent<TextMeshProUGUI>();
            back.arrowObject = UI("Back/Arrow", back.gameObject);
            back.arrowObject.AddComponent<Image>();
        });

        // The first button selects itself a frame after start.
        EngineHost.LoadScene("MenuPrincipal");
        // Two frames: one for start and one for the delayed self-selection of the button marked
        // first.
        EngineHost.RunFrames(2);
        GameObject jugar = o["Button - Jugar"], opciones = o["Button - Opciones"];
        var jugarText = o["Button - Jugar/Text"].GetComponent<TextMeshProUGUI>();
        var opcionesText = o["Button - Opciones/Text"].GetComponent<TextMeshProUGUI>();
        Assert.Same(glow, jugarText.fontSharedMaterial);
        // 42 is the selected size; after hover moves away the same text drops to 38.
        Assert.Equal(42f, jugarText.fontSize);
        Assert.True(o["Button - Jugar/Rocket"].activeSelf);
        // Self-selection at start already counts as a hover, so exactly one hover clip is on
        // Jugar's source.
        Assert.Equal(new[] { hover }, Shots(jugar));
        Assert.Same(normal, opcionesText.fontSharedMaterial);

        // Hover moves the selection and its look.
        EngineHost.PointerEnter(opciones);
        Assert.Same(opciones, Selected);
        Assert.Same(glow, opcionesText.fontSharedMaterial);
        Assert.True(o["Button - Opciones/Rocket"].activeSelf);
        Assert.Equal(new[] { hover }, Shots(opciones));
        Assert.Same(normal, jugarText.fontSharedMaterial);
        Assert.Equal(38f, jugarText.fontSize);
        Assert.False(o["Button - Jugar/Rocket"].activeSelf);

        // Opciones and Creditos open their panels in place of the menu; Escape brings it back.
        foreach (string name in new[] { "Opciones", "Creditos" })
        {
            // Clicking opens the matching panel, hides the menu and plays the click on the
            // button's own source; Escape must close the panel and give selection back to the
            // button that opened it.
            EngineHost.Click(o["Button - " + name]);
            Assert.True(o[name == "Opciones" ? "Options" : "Credits"].activeSelf);
            Assert.False(o["Menu"].activeSelf);
            Assert.Equal(click, Shots(o["Button - " + name])[^1]);
            EngineHost.Tap("escape");
            Assert.False(o[name == "Opciones" ? "Options" : "Credits"].activeSelf);
            Assert.True(o["Menu"].activeSelf);
            Assert.Same(o["Button - " + name], Selected);
        }

        // Jugar goes to the level menu through the loading scene.
        EngineHost.Click(jugar);
        // The click only stores the target; the switch to Loading appears after one more frame.
        EngineHost.RunFrames(1);
        Assert.Equal("Loading", Active);
        Assert.Equal("MenuNiveles", PlayerPrefs.GetString("SCENE_TO_LOAD"));

        // In a level: the back arrow brightens on hover and dims again.
        EngineHost.LoadScene("Nivel1");
        // Half a second lets the arrow settle at its resting alpha of 0.5 before hover is tested.
        EngineHost.RunSeconds(0.5f);
        var arrow = o["Back/Arrow"].GetComponent<Image>();
        Assert.Equal(0.5f, arrow.color.a, 3);
        EngineHost.PointerEnter(o["Back"]);
        EngineHost.RunSeconds(0.5f);
        // Hover raises alpha toward 1 and exit lowers it toward 0.5, over time rather than
        // instantly, hence the RunSeconds calls and the loose bounds.
        Assert.True(arrow.color.a > 0.98f);
        EngineHost.PointerExit(o["Back"]);
        EngineHost.RunSeconds(0.5f);
        Assert.True(arrow.color.a < 0.52f);

        // Paused: hover highlights the feedback button, Btn_Resume resumes.
        EngineHost.Tap("escape");
        Assert.Equal(0f, Time.timeScale);
        var levelsText = o["Btn_Levels/Text"].GetComponent<TextMeshProUGUI>();
        var sfx = AudioManager.Instance.GetComponent<AudioSource>();
        // Two rounds of hover on, hover off. The feedback button scales its 36-point base by 1.1
        // to about 39.6 when hovered and restores 36 when another button takes the hover.
        for (int i = 0; i < 2; i++)
        {
            EngineHost.PointerEnter(o["Btn_Levels"]);
            Assert.Same(glow, levelsText.fontSharedMaterial);
            Assert.Equal(36f * 1.1f, levelsText.fontSize, 3);
            Assert.True(o["Btn_Levels/Icon"].activeSelf);
            EngineHost.PointerEnter(o["Btn_Resume"]);
            Assert.Same(normal, levelsText.fontSharedMaterial);
            Assert.Equal(36f, levelsText.fontSize);
            Assert.False(o["Btn_Levels/Icon"].activeSelf);
        }
        // Only the two entries into Btn_Levels land on the manager's effects source; Btn_Resume
        // plays its hover on its own AudioSource.
        Assert.Equal(new[] { hover, hover }, sfx.playedOneShots);
        EngineHost.Click(o["Btn_Resume"]);
        Assert.Equal(1f, Time.timeScale);
        Assert.False(ScreenManager.Instance.IsPaused);

        // Paused again: the back arrow asks for the main menu, the level button for level select.
        EngineHost.Tap("escape");
        // No frame runs between this click and the next, so both act on the paused scene and the
        // later click decides what SCENE_TO_LOAD holds when Loading opens.
        EngineHost.Click(o["Back"]);
        Assert.Equal("MenuPrincipal", PlayerPrefs.GetString("SCENE_TO_LOAD"));
        EngineHost.Click(o["Btn_Levels"]);
        // Leaving through the level button must undo the pause: time scale back to 1, Pause panel
        // hidden before the load, and the click played through the manager.
        Assert.Equal(1f, Time.timeScale);
        Assert.False(o["Pause"].activeSelf);
        Assert.Equal(click, sfx.playedOneShots[^1]);
        EngineHost.RunFrames(1);
        Assert.Equal("Loading", Active);
        Assert.Equal("MenuNiveles", PlayerPrefs.GetString("SCENE_TO_LOAD"));

        // Salir quits.
        EngineHost.LoadScene("MenuPrincipal");
        EngineHost.RunFrames(1);
        EngineHost.Click(o["Button - Salir"]);
        // Quitting is observed through the host's QuitRequested flag instead of ending the
        // process.
        Assert.True(EngineHost.QuitRequested);
    }

    /// <summary>
    /// Registers a main menu whose Options panel has a slider and a percent label for each of
    /// master, music and effects, a preview clip and a back button inside the panel.
    /// </summary>
    private void OptionsScene()
    {
        EngineHost.RegisterScene("MenuPrincipal", () =>
        {
            UI("EventSystem").AddComponent<EventSystem>();
            Audio();
            UI("Button - Opciones", UI("Menu"));
            var options = UI("Options", null, false).AddComponent<OptionsMenu>();
            foreach (string s in new[] { "master", "music", "sfx" })
            {
                // Field names are built from the prefix, so "music" wires musicSlider and
                // musicValueText; the labels are mapped under "music%" and so on.
                EngineHost.Set(options, s + "Slider", UI(s).AddComponent<Slider>());
                EngineHost.Set(options, s + "ValueText", UI(s + "%").AddComponent<TextMeshProUGUI>());
            }
            EngineHost.Set(options, "sfxPreviewClip", click);
            EngineHost.Set(options, "backButton", UI("Back", o["Options"]).AddComponent<Button>());
        });
    }

    [Fact]
    public void OptionsShowSavedVolumesApplySlidersInDecibelsAndSaveOnClose()
    {
        EngineHost.Reset();
        OptionsScene();
        PlayerPrefs.SetFloat("VOL_MUSIC", 0.5f);
        EngineHost.LoadScene("MenuPrincipal");
        EngineHost.RunFrames(1);
        var options = o["Options"].GetComponent<OptionsMenu>();
        // A saved music level of 0.5 is applied on load as 20·log10(0.5), about -6.02 dB, before
        // the panel is ever opened.
        Assert.Equal(-6.02f, MixerDb("MusicVol"), 2);

        options.Open(o["Menu"], o["Button - Opciones"]);
        Assert.False(o["Menu"].activeSelf);
        Assert.Same(o["Back"], Selected);
        Slider master = o["master"].GetComponent<Slider>(), music = o["music"].GetComponent<Slider>(), sfx = o["sfx"].GetComponent<Slider>();
        // Master and effects have no saved value here and come up at 0.8, shown as "80%".
        Assert.Equal(0.8f, master.value);
        Assert.Equal(0.5f, music.value);
        Assert.Equal("50%", o["music%"].GetComponent<TextMeshProUGUI>().text);
        Assert.Equal("80%", o["sfx%"].GetComponent<TextMeshProUGUI>().text);

        // Dragging applies the level to the mixer in decibels and updates the label.
        music.value = 0.25f;
        sfx.value = 1f;
        master.value = 0f;
        // 0.25 gives 20·log10(0.25) ≈ -12.04 dB and 1 gives 0 dB, while 0 maps to the -80 dB floor
        // instead of minus infinity.
        Assert.Equal(-12.04f, MixerDb("MusicVol"), 2);
        Assert.Equal(0f, MixerDb("SFXVol"), 3);
        Assert.Equal(-80f, MixerDb("MasterVol"), 2);
        Assert.Equal("25%", o["music%"].GetComponent<TextMeshProUGUI>().text);
        Assert.Equal("100%", o["sfx%"].GetComponent<TextMeshProUGUI>().text);
        Assert.Equal("0%", o["master%"].GetComponent<TextMeshProUGUI>().text);
        // Moving the effects slider plays the preview clip once on the manager's source; the music
        // and master changes play nothing.
        Assert.Equal(new[] { click }, AudioManager.Instance.GetComponent<AudioSource>().playedOneShots);

        // Closing with the back button saves and returns to the menu.
        string prefsFile = Path.Combine(EngineHost.DataPath, "PlayerPrefs.json");
        // Slider moves alone must not write the prefs file; only closing the panel saves it.
        Assert.False(File.Exists(prefsFile));
        EngineHost.Click(o["Back"]);
        Assert.False(o["Options"].activeSelf);
        Assert.True(o["Menu"].activeSelf);
        // Closing puts selection back on the button that opened the panel, as in the Escape path
        // of the main menu test.
        Assert.Same(o["Button - Opciones"], Selected);
        Assert.Contains("VOL_MUSIC", File.ReadAllText(prefsFile));
    }

    [Fact]
    public void CreditsScrollByThemselvesPauseForKeysAndStickWrapAndCloseOnEscape()
    {
        EngineHost.Reset();
        EngineHost.RegisterScene("MenuPrincipal", () =>
        {
            UI("EventSystem").AddComponent<EventSystem>();
            UI("Button - Creditos", UI("Menu"));
            var credits = UI("Credits", null, false).AddComponent<CreditsMenu>();
            var scroll = UI("Scroll", o["Credits"]).AddComponent<ScrollRect>();
            // Viewport is 800 high and content 1700, so the content can travel 900 units; the
            // scene starts it scrolled 300 down to prove that opening resets it.
            scroll.viewport = (RectTransform)UI("Viewport", o["Scroll"]).transform;
            scroll.content = (RectTransform)UI("Content", o["Viewport"]).transform;
            EngineHost.SetRectSize(scroll.viewport, new Vector2(1000f, 800f));
            EngineHost.SetRectSize(scroll.content, new Vector2(1000f, 1700f));
            scroll.content.anchoredPosition = new Vector2(0f, 300f);
            EngineHost.Set(credits, "scrollRect", scroll);
        });
        EngineHost.LoadScene("MenuPrincipal");
        var content = (RectTransform)o["Content"].transform;
        float Y() => content.anchoredPosition.y;

        // Opens at the top, waits, then rises by itself.
        o["Credits"].GetComponent<CreditsMenu>().Open(o["Menu"], o["Button - Creditos"]);
        // After one second the position is still 0, so auto-scroll waits before moving; one second
        // later it has risen somewhere between 10 and 30 units.
        EngineHost.RunSeconds(1f);
        Assert.Equal(0f, Y());
        EngineHost.RunSeconds(1f);
        Assert.InRange(Y(), 10f, 30f);

        // Keys scroll by hand to the end and hold the auto-scroll.
        EngineHost.Press("s");
        // Holding the key for 2.5 seconds reaches the 900-unit limit and clamps there.
        EngineHost.RunSeconds(2.5f);
        EngineHost.Release("s");
        Assert.Equal(900f, Y());
        // Another 2.5 seconds without input leaves it at 900, so manual scrolling holds
        // auto-scroll off for at least that long.
        EngineHost.RunSeconds(2.5f);
        Assert.Equal(900f, Y());

        // The stick pushed up scrolls back.
        EngineHost.ConnectGamepad();
        EngineHost.Stick(new Vector2(0f, 1f));
        EngineHost.RunSeconds(0.25f);
        EngineHost.Stick(new Vector2(0f, 0f));
        // A quarter second of full stick up brings it back about 100 units, to roughly 800.
        Assert.InRange(Y(), 795f, 805f);

        // After the pause it scrolls past the end and wraps to the top.
        EngineHost.RunSeconds(6.8f);
        Assert.Equal(0f, Y());

        EngineHost.Tap("escape");
        Assert.False(o["Credits"].activeSelf);
        Assert.True(o["Menu"].activeSelf);
        Assert.Same(o["Button - Creditos"], Selected);
    }

    /// <summary>
    /// Registers a level select with three LevelButtons, each with its own AudioSource and six
    /// state children; only Hover and Play start inactive.
    /// </summary>
    private void LevelSelectScene()
    {
        EngineHost.RegisterScene("MenuNiveles", () =>
        {
            var manager = UI("Levels").AddComponent<LevelManager>();
            manager.levelButtons = new LevelButton[3];
            for (int i = 0; i < 3; i++)
            {
                string name = "Button - Level " + (i + 1);
                var go = UI(name, manager.gameObject);
                go.AddComponent<AudioSource>();
                var b = manager.levelButtons[i] = go.AddComponent<LevelButton>();
                b.hoverClip = hover;
                b.borderIncomplete = UI(name + "/Incomplete", go);
                b.borderComplete = UI(name + "/Complete", go);
                b.borderHover = UI(name + "/Hover", go, false);
                b.backgroundBlocked = UI(name + "/Blocked", go);
                b.backgroundPlay = UI(name + "/Play", go, false);
                b.spanCompleted = UI(name + "/Done", go);
            }
        });
    }

    /// <summary>
    /// Lists the active state children of one level button in a fixed order, joined with commas, so
    /// each visual state compares as one string such as "Complete,Done".
    /// </summary>
    private string Shown(int level)
    {
        var shown = new List<string>();
        foreach (string part in new[] { "Incomplete", "Complete", "Hover", "Blocked", "Play", "Done" })
            if (o["Button - Level " + level + "/" + part].activeSelf) shown.Add(part);
        return string.Join(",", shown);
    }

    /// <summary>
    /// The save lives under the data path and the template under streaming assets; Template reads
    /// the template file fresh at each use.
    /// </summary>
    private string SavePath => Path.Combine(EngineHost.DataPath, "levels.json");
    private static string TemplatePath => Path.Combine(Application.streamingAssetsPath, "levels.json");
    private static string Template => File.ReadAllText(TemplatePath);

    [Fact]
    public void LevelSelectShowsSavedProgressAndOpenLevelsLoadThroughLoading()
    {
        EngineHost.Reset();
        LevelSelectScene();
        Scenes("Loading");

        // First run: the template is copied and only level 1 is open.
        EngineHost.LoadScene("MenuNiveles");
        EngineHost.RunFrames(1);
        // With no save present, the template file is copied byte for byte to the save path.
        Assert.Equal(Template, File.ReadAllText(SavePath));
        Assert.Equal("Incomplete", Shown(1));
        Assert.Equal("Blocked", Shown(2));

        // Values per level: 2 shows as completed, 1 as open but not completed, 0 as blocked, as
        // the next three assertions check.
        SaveSystem.SaveLevelProgress(new LevelProgressData { levels = new[] { 2, 1, 0 } });
        EngineHost.LoadScene("MenuNiveles");
        EngineHost.RunFrames(1);
        Assert.Equal("Complete,Done", Shown(1));
        Assert.Equal("Incomplete", Shown(2));
        Assert.Equal("Blocked", Shown(3));

        // Hover on an open level shrinks it and plays the clip once.
        GameObject two = o["Button - Level 2"], three = o["Button - Level 3"];
        // Entering twice still plays the hover clip only once, and a second of time lets the scale
        // ease to 0.9.
        EngineHost.PointerEnter(two);
        EngineHost.PointerEnter(two);
        EngineHost.RunSeconds(1f);
        Assert.Equal("Incomplete,Hover,Play", Shown(2));
        Assert.Equal(0.9f, two.transform.localScale.x, 3);
        Assert.Equal(new[] { hover }, Shots(two));
        EngineHost.PointerExit(two);
        EngineHost.RunSeconds(1f);
        Assert.Equal(1f, two.transform.localScale.x, 3);
        Assert.Equal("Incomplete", Shown(2));

        // A blocked level ignores hover and click.
        EngineHost.PointerEnter(three);
        EngineHost.Click(three);
        EngineHost.RunSeconds(1f);
        Assert.Equal("Blocked", Shown(3));
        Assert.Equal(1f, three.transform.localScale.x);
        Assert.Empty(Shots(three));
        Assert.Equal("MenuNiveles", Active);

        // An open level loads through Loading with its scene name in SCENE_TO_LOAD; level 2 maps
        // to Nivel2.
        EngineHost.Click(two);
        EngineHost.RunFrames(1);
        Assert.Equal("Loading", Active);
        Assert.Equal("Nivel2", PlayerPrefs.GetString("SCENE_TO_LOAD"));
    }

    [Theory]
    [InlineData("{\"niveles\": [2, 2, 2]}")]
    [InlineData("{\"levels\": [2, 1,")]
    [InlineData("")]
    public void LevelSave_ThatIsDamagedIsRestoredFromTheTemplate(string damaged)
    {
        EngineHost.Reset();
        LevelSelectScene();
        Scenes("Loading");
        File.WriteAllText(SavePath, damaged);

        EngineHost.LoadScene("MenuNiveles");
        EngineHost.RunFrames(1);
        Assert.Equal("Incomplete", Shown(1));
        Assert.Equal("Blocked", Shown(2));
        Assert.Equal(Template, File.ReadAllText(SavePath));
        // Level 2 stays blocked after the restore, so clicking it keeps the scene.
        EngineHost.Click(o["Button - Level 2"]);
        EngineHost.RunFrames(1);
        Assert.Equal("MenuNiveles", Active);
    }

    [Theory]
    [InlineData(null)]
    [InlineData("{\"levels\": [2, 1,")]
    public void LevelSave_WithoutATemplateLoadsNothingAndThrowsNothing(string save)
    {
        EngineHost.Reset();
        LevelSelectScene();
        if (save != null) File.WriteAllText(SavePath, save);
        File.Move(TemplatePath, TemplatePath + ".away");
        try
        {
            EngineHost.LoadScene("MenuNiveles");
            EngineHost.RunFrames(1);
        }
        finally { File.Move(TemplatePath + ".away", TemplatePath); }
        Assert.Contains(EngineHost.Logs, l => l.Contains("No se pudo cargar el progreso"));
        Assert.DoesNotContain(EngineHost.Logs, l => l.Contains("Exception"));
        Assert.Equal("MenuNiveles", Active);
    }

    [Fact]
    public void OneAudioManagerCrossfadesMusicByStateRoutesSourcesAndKeepsVolumes()
    {
        EngineHost.Reset();
        AudioSource ambient = null, engine = null, custom = null;
        AudioMixerGroup own = null;
        EngineHost.RegisterScene("MenuPrincipal", () =>
        {
            // GameManager is present in the first scene, whose state changes appear to drive which
            // music plays in the following scenes.
            new GameObject("GameManager").AddComponent<GameManager>();
            Audio();
            ambient = new GameObject("Ambient").AddComponent<AudioSource>();
        });
        EngineHost.RegisterScene("Nivel1", () =>
        {
            Audio();
            engine = new GameObject("Engine").AddComponent<AudioSource>();
            custom = new GameObject("Custom").AddComponent<AudioSource>();
            // This source already has a group of its own; routing must leave it as it is and only
            // fill in sources that have none.
            custom.outputAudioMixerGroup = own = mixer.FindMatchingGroups("Master")[0];
        });
        Scenes("MenuNiveles");

        EngineHost.LoadScene("MenuPrincipal");
        var audio = AudioManager.Instance;
        // Kept because the next scene's Audio call overwrites the mixer field with its own mixer.
        var first = mixer;
        AudioSource music1 = audio.transform.Find("Music1").GetComponent<AudioSource>();
        AudioSource music2 = audio.transform.Find("Music2").GetComponent<AudioSource>();
        EngineHost.RunSeconds(1.6f);
        // Menu music comes in on the second source while the first stays silent; the crossfade
        // alternates sources.
        Assert.Same(menuMusic, music2.clip);
        Assert.True(music2.isPlaying && music2.volume == 1f && !music1.isPlaying);
        Assert.Equal("SFX", ambient.outputAudioMixerGroup.name);
        Assert.Equal("Music", music1.outputAudioMixerGroup.name);

        // A level: the copy in it goes, gameplay music fades in over the menu music.
        SceneManager.LoadScene("Nivel1");
        EngineHost.RunSeconds(0.75f);
        Assert.Same(audio, AudioManager.Instance);
        // The AudioManager built by Nivel1 is gone and the first instance survives the load.
        Assert.Single(Object.FindObjectsByType<AudioManager>(FindObjectsInactive.Include));
        Assert.Same(gameMusic, music1.clip);
        // At 0.75 seconds both sources sit in the middle of the crossfade, between 0.3 and 0.7.
        Assert.InRange(music1.volume, 0.3f, 0.7f);
        Assert.InRange(music2.volume, 0.3f, 0.7f);
        // The new scene's unrouted source goes to the SFX group of the surviving manager's mixer,
        // not the one built with the level.
        Assert.Equal(first.FindMatchingGroups("SFX")[0], engine.outputAudioMixerGroup);
        Assert.Same(own, custom.outputAudioMixerGroup);
        EngineHost.RunSeconds(1f);
        Assert.True(music1.isPlaying && music1.volume == 1f && !music2.isPlaying);

        // Level select brings the menu music back.
        SceneManager.LoadScene("MenuNiveles");
        EngineHost.RunSeconds(2f);
        Assert.Same(menuMusic, music2.clip);
        Assert.True(music2.isPlaying && !music1.isPlaying);

        // Volumes survive to the next run.
        audio.SetMusicVolume(0.3f);
        PlayerPrefs.Save();
        string dir = EngineHost.DataPath;
        // Reusing the same data path lets the saved prefs carry over into a fresh run.
        EngineHost.Reset(dataPath: dir);
        EngineHost.RegisterScene("MenuPrincipal", () => Audio());
        EngineHost.LoadScene("MenuPrincipal");
        EngineHost.RunFrames(1);
        Assert.Equal(0.3f, AudioManager.Instance.MusicVolume);
        Assert.Equal(0.8f, AudioManager.Instance.SFXVolume);
        // A music level of 0.3 is restored and applied as 20·log10(0.3) ≈ -10.46 dB; effects fall
        // back to 0.8.
        Assert.Equal(-10.46f, MixerDb("MusicVol"), 2);
    }

    [Fact]
    public void Music_AStateChangeBackDuringACrossfadeEndsOnTheRequestedClip()
    {
        EngineHost.Reset();
        EngineHost.RegisterScene("MenuPrincipal", () =>
        {
            new GameObject("GameManager").AddComponent<GameManager>();
            Audio();
        });
        Scenes("MenuNiveles", "Nivel1");
        EngineHost.LoadScene("MenuPrincipal");
        AudioSource music1 = AudioManager.Instance.transform.Find("Music1").GetComponent<AudioSource>();
        AudioSource music2 = AudioManager.Instance.transform.Find("Music2").GetComponent<AudioSource>();

        // The level select asks for the menu music while it still fades in: the fade goes on.
        EngineHost.RunSeconds(0.5f);
        // Half a second into the menu fade-in the level select asks for the same music; the volume
        // keeps rising, so the fade is not restarted.
        float fadingIn = music2.volume;
        SceneManager.LoadScene("MenuNiveles");
        EngineHost.RunFrames(2);
        Assert.True(music2.volume > fadingIn);

        // A level, the level select, and a level again before the menu music is in.
        SceneManager.LoadScene("Nivel1");
        EngineHost.RunSeconds(2f);
        SceneManager.LoadScene("MenuNiveles");
        EngineHost.RunSeconds(0.5f);
        SceneManager.LoadScene("Nivel1");
        EngineHost.RunSeconds(2f);
        AudioSource playing = music1.isPlaying ? music1 : music2, other = playing == music1 ? music2 : music1;
        Assert.Same(gameMusic, playing.clip);
        Assert.Equal(1f, playing.volume);
        Assert.False(other.isPlaying);
    }
}
