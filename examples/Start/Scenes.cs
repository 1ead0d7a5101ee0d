// The scenes of the build, written as code: each builder creates the GameObjects and components the
// scene holds and sets their serialized fields as the scene file would. Art and sound are blank
// placeholders. Objects keep the names used here, so commands and checks can find them.
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Scenes
{
    // The last level in the build: Nivel1 to Nivel9 are registered, and VictoryUI shows Next up to Nivel8.
    private const int LastLevel = 9;

    public static void Register()
    {
        EngineHost.RegisterScene("MenuPrincipal", MenuPrincipal);
        EngineHost.RegisterScene("MenuNiveles", MenuNiveles);
        EngineHost.RegisterScene("Loading", Loading);
        for (int n = 1; n <= LastLevel; n++) EngineHost.RegisterScene("Nivel" + n, Level);
    }

    // ---------------- MenuPrincipal ----------------
    /// <summary>The persistent [Core] prefab: GameManager, AudioManager with its sources and mixer, EventSystem.</summary>
    public static GameObject Core()
    {
        var core = new GameObject("[Core]");
        core.AddComponent<GameManager>();
        var audio = core.AddComponent<AudioManager>();
        EngineHost.Set(audio, "audioMixer", EngineHost.Mixer(new[] { "Master", "Master/Music", "Master/SFX" }, "MasterVol", "MusicVol", "SFXVol"));
        EngineHost.Set(audio, "musicSource1", Source("Music Source 1", core.transform));
        EngineHost.Set(audio, "musicSource2", Source("Music Source 2", core.transform));
        EngineHost.Set(audio, "sfxSource", Source("SFX Source", core.transform));
        EngineHost.Set(audio, "menuMusicClip", Clip("menu-music"));
        EngineHost.Set(audio, "gameplayMusicClip", Clip("gameplay-music"));
        Obj("EventSystem", core.transform).AddComponent<EventSystem>();
        return core;
    }

    public static void MenuPrincipal()
    {
        Core();
        var canvas = Canvas("Canvas");
        var menu = EngineHost.UIObject("Main Menu", canvas);
        var options = OptionsPanel(canvas);
        var credits = CreditsPanel(canvas);
        MenuButton("Button - Jugar", menu, null).seleccionarAlInicio = true;
        MenuButton("Button - Opciones", menu, options);
        MenuButton("Button - Creditos", menu, credits);
        MenuButton("Button - Salir", menu, null);
    }

    private static BotonEspacial MenuButton(string name, GameObject menu, MenuSubPanel panel)
    {
        var go = EngineHost.UIObject(name, menu.transform);
        go.AddComponent<Image>();
        go.AddComponent<AudioSource>().playOnAwake = false;
        var b = go.AddComponent<BotonEspacial>();
        b.miTexto = Text("Label", go.transform, name.Substring(9));
        b.miCohete = EngineHost.UIObject("Rocket", go.transform);
        b.miCohete.AddComponent<Image>();
        b.miCohete.SetActive(false);
        b.matNoSelect = Mat("Text Normal");
        b.matSelect = Mat("Text Glow");
        b.clipHover = Clip("hover");
        b.clipClick = Clip("click");
        b.panelDestino = panel;
        b.panelMenu = menu;
        return b;
    }

    /// <summary>The hidden volume panel: three sliders with % labels and a back button.</summary>
    public static OptionsMenu OptionsPanel(Transform parent)
    {
        var panel = EngineHost.UIObject("Options Panel", parent);
        var menu = panel.AddComponent<OptionsMenu>();
        foreach (var bus in new[] { "master", "music", "sfx" })
        {
            var slider = Slider("Slider - " + bus, panel.transform);
            EngineHost.Set(menu, bus + "Slider", slider);
            EngineHost.Set(menu, bus + "ValueText", Text("Value - " + bus, slider.transform, "80%"));
        }
        EngineHost.Set(menu, "backButton", UIButton("Options - Back", panel.transform));
        EngineHost.Set(menu, "sfxPreviewClip", Clip("sfx-preview"));
        panel.SetActive(false);
        return menu;
    }

    /// <summary>The hidden credits panel: a ScrollRect whose 1200-high content overflows its 400-high viewport.</summary>
    public static CreditsMenu CreditsPanel(Transform parent)
    {
        var panel = EngineHost.UIObject("Credits Panel", parent);
        var menu = panel.AddComponent<CreditsMenu>();
        var scroll = panel.AddComponent<ScrollRect>();
        scroll.viewport = (RectTransform)EngineHost.UIObject("Viewport", panel.transform).transform;
        scroll.content = (RectTransform)EngineHost.UIObject("Content", scroll.viewport).transform;
        EngineHost.SetRectSize(scroll.viewport, new Vector2(800f, 400f));
        EngineHost.SetRectSize(scroll.content, new Vector2(800f, 1200f));
        Text("Credits Text", scroll.content, "Credits");
        EngineHost.Set(menu, "scrollRect", scroll);
        EngineHost.Set(menu, "backButton", UIButton("Credits - Back", panel.transform));
        panel.SetActive(false);
        return menu;
    }

    // ---------------- MenuNiveles ----------------
    public static void MenuNiveles()
    {
        var canvas = Canvas("Canvas");
        var manager = new GameObject("LevelManager").AddComponent<LevelManager>();
        var buttons = new LevelButton[9];
        for (int i = 0; i < 9; i++)
        {
            var go = EngineHost.UIObject("Button - Level " + (i + 1), canvas);
            go.AddComponent<Image>();
            go.AddComponent<AudioSource>().playOnAwake = false;
            var b = buttons[i] = go.AddComponent<LevelButton>();
            b.borderIncomplete = Visual("Border Incomplete", go);
            b.borderComplete = Visual("Border Complete", go);
            b.borderHover = Visual("Border Hover", go);
            b.backgroundBlocked = Visual("Background Blocked", go);
            b.backgroundPlay = Visual("Background Play", go);
            b.spanCompleted = Visual("Span Completed", go);
            b.hoverClip = Clip("level-hover");
        }
        manager.levelButtons = buttons;

        var back = EngineHost.UIObject("Button - Menu Principal", canvas).AddComponent<MainMenuViewButton>();
        back.textObject = Text("TextPlay", back.transform, "Menu").gameObject;
        back.arrowObject = Visual("ArrowButton", back.gameObject);
    }

    private static GameObject Visual(string name, GameObject parent)
    {
        var go = EngineHost.UIObject(name, parent.transform);
        go.AddComponent<Image>();
        return go;
    }

    // ---------------- Loading ----------------
    public static void Loading()
    {
        var canvas = Canvas("Canvas");
        var screen = new GameObject("LoadingScreen").AddComponent<LoadingScreen>();
        screen.progressBar = Slider("Progress Bar", canvas);
        screen.fadeImage = EngineHost.UIObject("Fade", canvas).AddComponent<Image>();
        screen.fadeImage.color = Color.black;
    }

    // ---------------- Nivel1..9 ----------------
    // Layout along +X (z = 0), ground top at y = 0:
    //   Ship start (0, 5)   Fuel Can (4, 7)   Star 1 (8, 3.5)   Star 2 (14, 7)   Repair Kit (18, 6)
    //   Landing Pad (20, 0) with its trigger over x 17..23, y 0..2   Space Mine (26, 2)   Star 3 (28, 5)
    //   Wall at x = 32 (solid, y -5..25)   Ground: x -15..45, y -1..0.
    // Holding D about 1.2 s from the start passes through Star 1; letting go, the ship glides down onto the pad.
    public static void Level()
    {
        var ship = Ship();
        var hud = Hud(ship, out var chargeSliders);
        EngineHost.Set(ship.GetComponent<DashPowerUp>(), "chargeSliders", chargeSliders);

        var cam = Obj("Main Camera", null, new Vector3(0f, 5f, -10f));
        cam.tag = "MainCamera";
        EngineHost.Set(cam.AddComponent<CamaraSeguimiento2_5D>(), "objetivo", ship.transform);

        var fx = EngineHost.Prefab("Pickup FX", go => go.AddComponent<ParticleSystem>());
        Pickup<StarCollectible>("Star 1", new Vector3(8f, 3.5f, 0f), fx);
        Pickup<StarCollectible>("Star 2", new Vector3(14f, 7f, 0f), fx);
        Pickup<StarCollectible>("Star 3", new Vector3(28f, 5f, 0f), fx);
        Pickup<FuelCollectible>("Fuel Can", new Vector3(4f, 7f, 0f), fx);
        Pickup<HealthCollectible>("Repair Kit", new Vector3(18f, 6f, 0f), fx);

        var mine = Obj("Space Mine", null, new Vector3(26f, 2f, 0f));
        var mineShape = mine.AddComponent<SphereCollider>();
        mineShape.isTrigger = true;
        var dealer = mine.AddComponent<DamageDealer>();
        EngineHost.Set(dealer, "impactEffectPrefab", fx);
        EngineHost.Set(dealer, "impactClip", Clip("mine-hit"));

        Box("Ground", new Vector3(15f, -0.5f, 0f), new Vector3(60f, 1f, 4f));
        Box("Wall", new Vector3(32f, 10f, 0f), new Vector3(1f, 30f, 4f));

        var pad = Obj("Landing Pad", null, new Vector3(20f, 0f, 0f));
        var zone = pad.AddComponent<BoxCollider>();
        zone.isTrigger = true;
        zone.center = new Vector3(0f, 1f, 0f);
        zone.size = new Vector3(6f, 2f, 2f);
        pad.AddComponent<MeshRenderer>().sharedMaterial = Mat("Pad");
        Obj("Pad Light", pad.transform, new Vector3(0f, 3f, 0f)).AddComponent<Light>().type = LightType.Spot;
        pad.AddComponent<LevelEndBase>();
    }

    /// <summary>The ship tagged Player with its physics, health, fuel, score, controls and effects.</summary>
    public static GameObject Ship()
    {
        var ship = Obj("Ship", null, new Vector3(0f, 5f, 0f));
        ship.tag = "Player";
        ship.AddComponent<Rigidbody>();
        ship.AddComponent<BoxCollider>().size = new Vector3(1.5f, 0.5f, 1f);
        var model = Obj("Ship Model", ship.transform);
        var renderer = model.AddComponent<MeshRenderer>();
        renderer.sharedMaterial = Mat("Ship");

        var health = ship.AddComponent<PlayerHealth>();
        EngineHost.Set(health, "shipRenderer", renderer);
        EngineHost.Set(health, "explosionChildObject", Particles("Explosion", ship.transform).gameObject);
        EngineHost.Set(health, "shipVisualModel", model);
        EngineHost.Set(health, "explosionClip", Clip("explosion"));
        EngineHost.Set(ship.AddComponent<PlayerFuel>(), "lowFuelAlarmClip", Clip("low-fuel-beep"));
        ship.AddComponent<PlayerScore>();

        var controller = ship.AddComponent<ShipController>();
        controller.movingParticles = new[] { Particles("Thrust", model.transform) };
        controller.idleParticles = new[] { Particles("Idle Flame", model.transform) };
        EngineHost.Set(controller, "idleClip", Clip("engine-idle"));
        EngineHost.Set(controller, "horizontalClip", Clip("engine-horizontal"));
        EngineHost.Set(controller, "verticalClip", Clip("engine-vertical"));

        var crash = ship.AddComponent<ShipCollisionHandler>();
        EngineHost.Set(crash, "impactSparksObject", Particles("Impact Sparks", ship.transform).gameObject);
        EngineHost.Set(crash, "softHitClip", Clip("soft-hit"));
        EngineHost.Set(crash, "hardHitClip", Clip("hard-hit"));

        var scaler = ship.AddComponent<ShipScaler>();
        EngineHost.Set(scaler, "shrinkClip", Clip("shrink"));
        EngineHost.Set(scaler, "growClip", Clip("grow"));
        EngineHost.Set(scaler, "blockedClip", Clip("blocked"));

        var dash = ship.AddComponent<DashPowerUp>();
        EngineHost.Set(dash, "dashParticlesObject", Particles("Dash Trail", ship.transform).gameObject);
        EngineHost.Set(dash, "dashSoundClip", Clip("dash"));
        return ship;
    }

    /// <summary>The level's HUD canvas: ScreenManager, PlayerHUD, ActionButtonsHUD, PauseUI, GameOverUI, VictoryUI.</summary>
    public static GameObject Hud(GameObject ship, out List<Slider> chargeSliders)
    {
        var hud = EngineHost.UIObject("HUD");
        hud.AddComponent<Canvas>();
        var screen = hud.AddComponent<ScreenManager>();

        var bars = EngineHost.UIObject("PlayerHUD", hud.transform);
        var playerHud = bars.AddComponent<PlayerHUD>();
        var healthBar = Slider("Health Bar", bars.transform);
        var fuelBar = Slider("Fuel Bar", bars.transform);
        EngineHost.Set(playerHud, "healthBar", healthBar);
        EngineHost.Set(playerHud, "healthFill", healthBar.fillRect.GetComponent<Image>());
        EngineHost.Set(playerHud, "fuelBar", fuelBar);
        EngineHost.Set(playerHud, "fuelFill", fuelBar.fillRect.GetComponent<Image>());
        var warning = EngineHost.UIObject("Low Fuel Warning", bars.transform);
        EngineHost.Set(playerHud, "lowFuelWarningContainer", warning);
        EngineHost.Set(playerHud, "warningIconsA", new[] { Visual("Warning A", warning).GetComponent<Image>() });
        EngineHost.Set(playerHud, "warningIconsB", new[] { Visual("Warning B", warning).GetComponent<Image>() });
        EngineHost.Set(playerHud, "starsText", Text("Stars Text", bars.transform, "0 / 3"));
        EngineHost.Set(playerHud, "healthValueText", Text("Health Value", bars.transform, ""));
        EngineHost.Set(playerHud, "fuelValueText", Text("Fuel Value", bars.transform, ""));
        EngineHost.Set(playerHud, "playerObject", ship);

        var actions = EngineHost.UIObject("ActionButtonsHUD", hud.transform);
        var actionHud = actions.AddComponent<ActionButtonsHUD>();
        var dashSlot = ActionSlot(actionHud, "dashButton", "Dash Button");
        ActionSlot(actionHud, "scaleButton", "Scale Button");
        EngineHost.Set(actionHud, "shrinkSprite", EngineHost.Sprite("shrink"));
        EngineHost.Set(actionHud, "growSprite", EngineHost.Sprite("grow"));
        chargeSliders = new List<Slider>();
        for (int i = 1; i <= 3; i++) chargeSliders.Add(Slider("Charge " + i, dashSlot.transform));

        var pauseGo = EngineHost.UIObject("PauseUI", hud.transform);
        var pause = pauseGo.AddComponent<PauseUI>();
        var pausePanel = EngineHost.UIObject("Pause Panel", pauseGo.transform);
        var content = EngineHost.UIObject("Pause Content", pausePanel.transform);
        EngineHost.Set(pause, "pausePanel", pausePanel);
        EngineHost.Set(pause, "pauseContent", content);
        EngineHost.Set(pause, "btnResume", UIButton("Btn_Resume", content.transform));
        EngineHost.Set(pause, "btnRestart", UIButton("Btn_Restart", content.transform));
        EngineHost.Set(pause, "btnLevelSelect", UIButton("Btn_LevelSelect", content.transform));
        EngineHost.Set(pause, "btnMainMenu", UIButton("Btn_MainMenu", content.transform));
        EngineHost.Set(pause, "btnOptions", UIButton("Btn_Options", content.transform));
        EngineHost.Set(pause, "optionsMenu", OptionsPanel(pausePanel.transform));
        EngineHost.Set(pause, "pauseManager", screen);

        var overGo = EngineHost.UIObject("GameOverUI", hud.transform);
        var over = overGo.AddComponent<GameOverUI>();
        var overPanel = EngineHost.UIObject("Game Over Panel", overGo.transform);
        EngineHost.Set(over, "gameOverPanel", overPanel);
        EngineHost.Set(over, "panelToHide", bars);
        EngineHost.Set(over, "starsResultText", Text("Game Over Stars", overPanel.transform, ""));
        var retry = UIButton("Btn_Retry", overPanel.transform);
        retry.onClick.AddListener(retry.gameObject.AddComponent<RetryButton>().RestartLevel);

        var winGo = EngineHost.UIObject("VictoryUI", hud.transform);
        var win = winGo.AddComponent<VictoryUI>();
        var winPanel = EngineHost.UIObject("Victory Panel", winGo.transform);
        var window = EngineHost.UIObject("Window", winPanel.transform);
        var star = EngineHost.UIObject("Star Template", window.transform);
        Visual("Fill", star);
        EngineHost.Set(win, "victoryPanel", winPanel);
        EngineHost.Set(win, "window", window.transform);
        EngineHost.Set(win, "hideOnShow", new[] { bars, actions });
        EngineHost.Set(win, "levelNameText", Text("Level Name", window.transform, ""));
        EngineHost.Set(win, "starsCountText", Text("Stars Count", window.transform, ""));
        EngineHost.Set(win, "starsContainer", EngineHost.UIObject("Stars", window.transform).transform);
        EngineHost.Set(win, "starTemplate", star.transform);
        EngineHost.Set(win, "starClip", Clip("star-pop"));
        EngineHost.Set(win, "victoryClip", Clip("victory"));
        EngineHost.Set(win, "lastLevel", LastLevel);
        EngineHost.Set(win, "btnNext", UIButton("Victory - Next", window.transform));
        EngineHost.Set(win, "btnRetry", UIButton("Victory - Retry", window.transform));
        EngineHost.Set(win, "btnLevelSelect", UIButton("Victory - Levels", window.transform));
        return hud;
    }

    // One ActionButtonsHUD slot: its root (ring image, canvas group) and an icon; the slot class is
    // private to the script, so its instance is reached the way the serializer does, by reflection.
    private static GameObject ActionSlot(ActionButtonsHUD hud, string field, string name)
    {
        var root = Visual(name, hud.gameObject);
        object slot = typeof(ActionButtonsHUD).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(hud);
        EngineHost.Set(slot, "root", root);
        EngineHost.Set(slot, "ring", root.GetComponent<Image>());
        EngineHost.Set(slot, "icon", Visual("Icon", root).GetComponent<Image>());
        EngineHost.Set(slot, "pulseTarget", root.transform);
        EngineHost.Set(slot, "group", root.AddComponent<CanvasGroup>());
        return root;
    }

    private static void Pickup<T>(string name, Vector3 position, GameObject fx) where T : CollectibleBase
    {
        var go = Obj(name, null, position);
        var shape = go.AddComponent<SphereCollider>();
        shape.isTrigger = true;
        shape.radius = 0.75f;
        var pickup = go.AddComponent<T>();
        EngineHost.Set(pickup, "collectSound", Clip(name + " pickup"));
        EngineHost.Set(pickup, "collectEffectPrefab", fx);
    }

    // ---------------- Small builders ----------------
    private static GameObject Obj(string name, Transform parent, Vector3 position = default)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
        go.transform.localPosition = position;
        return go;
    }

    private static void Box(string name, Vector3 position, Vector3 size) =>
        Obj(name, null, position).AddComponent<BoxCollider>().size = size;

    private static Transform Canvas(string name)
    {
        var go = EngineHost.UIObject(name);
        go.AddComponent<Canvas>();
        return go.transform;
    }

    private static TextMeshProUGUI Text(string name, Transform parent, string text)
    {
        var label = EngineHost.UIObject(name, parent).AddComponent<TextMeshProUGUI>();
        label.text = text;
        return label;
    }

    private static Slider Slider(string name, Transform parent)
    {
        var slider = EngineHost.UIObject(name, parent).AddComponent<Slider>();
        slider.fillRect = (RectTransform)Visual("Fill", slider.gameObject).transform;
        return slider;
    }

    // A Button with a label and the UIButtonFeedback highlight.
    private static Button UIButton(string name, Transform parent)
    {
        var go = EngineHost.UIObject(name, parent);
        go.AddComponent<Image>();
        var button = go.AddComponent<Button>();
        var feedback = go.AddComponent<UIButtonFeedback>();
        EngineHost.Set(feedback, "label", Text("Label", go.transform, name));
        EngineHost.Set(feedback, "normalMaterial", Mat("Text Normal"));
        EngineHost.Set(feedback, "selectedMaterial", Mat("Text Glow"));
        EngineHost.Set(feedback, "hoverClip", Clip("hover"));
        EngineHost.Set(feedback, "clickClip", Clip("click"));
        return button;
    }

    private static AudioSource Source(string name, Transform parent)
    {
        var source = Obj(name, parent).AddComponent<AudioSource>();
        source.playOnAwake = false;
        return source;
    }

    private static ParticleSystem Particles(string name, Transform parent) => Obj(name, parent).AddComponent<ParticleSystem>();
    private static AudioClip Clip(string name) => EngineHost.Clip(name, 1f);

    private static Material Mat(string name) =>
        new Material(Shader.Find("Lit") ?? EngineHost.Shader("Lit", "_Color", "_BaseColor", "_EmissionColor")) { name = name };
}
