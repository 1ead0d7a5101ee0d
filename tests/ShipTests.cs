// The player's ship flying, burning fuel, taking hits, collecting stars, its HUD,
// the dash and the shrink, each started on the engine stand-in the way a level starts them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ShipTests
{
    // ---------------- Level pieces ----------------

    // A level's ship: tagged Player, a unit box body with health, fuel and score, a model child whose
    // renderer flashes, then the job's own scripts and the controller.
    private static GameObject Ship(params Type[] scripts)
    {
        // Scripts go on in a fixed order: body and collider, the model child, the three player
        // stats, any extra scripts a job passes, and ShipController last, so each passed script is
        // already on the object when the controller is added.
        var ship = new GameObject("Ship") { tag = "Player" };
        ship.AddComponent<Rigidbody>();
        ship.AddComponent<BoxCollider>();
        // The model starts white; the hit job checks that a hit turns it red and that it then
        // returns to this white.
        Child(ship, "Model").AddComponent<MeshRenderer>().sharedMaterial = new Material(EngineHost.Shader("Lit", "_Color")) { color = Color.white };
        ship.AddComponent<PlayerHealth>();
        ship.AddComponent<PlayerFuel>();
        ship.AddComponent<PlayerScore>();
        foreach (var s in scripts) ship.AddComponent(s);
        ship.AddComponent<ShipController>();
        return ship;
    }

    /// <summary>
    /// SetParent with worldPositionStays false keeps the zero local position, so the new child sits
    /// exactly on its parent.
    /// </summary>
    private static GameObject Child(GameObject parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    /// <summary>
    /// One box collider of the given size centred on center; pickups and mines pass trigger true,
    /// while floors and walls stay solid so the ship bumps against them.
    /// </summary>
    private static GameObject Box(string name, Vector3 center, Vector3 size, bool trigger = false)
    {
        var go = new GameObject(name);
        go.transform.position = center;
        var box = go.AddComponent<BoxCollider>();
        box.size = size;
        box.isTrigger = trigger;
        return go;
    }

    // Top face at y = -0.5, where the unit ship built at the origin rests.
    private static void Floor() => Box("Floor", new Vector3(15f, -1f, 0f), new Vector3(70f, 1f, 4f));

    /// <summary>
    /// A solid 1 by 6 by 4 block centred at y 2, spanning x - 0.5 to x + 0.5 and y -1 to 5;
    /// Wall(1.5f) puts its face at x 1, leaving a 0.5 gap to the right face of the unit ship at the
    /// origin, which sits at x 0.5.
    /// </summary>
    private static GameObject Wall(float x) => Box("Wall", new Vector3(x, 2f, 0f), new Vector3(1f, 6f, 4f));

    /// <summary>
    /// A unit trigger box named after T, carrying one T component.
    /// </summary>
    private static GameObject Pickup<T>(Vector3 at) where T : Component
    {
        var go = Box(typeof(T).Name, at, Vector3.one, true);
        go.AddComponent<T>();
        return go;
    }

    /// <summary>
    /// A trigger box, 1 by 2 by 4 unless a size is given, whose DamageDealer has its private
    /// damageAmount written through EngineHost.Set, as the inspector would fill it.
    /// </summary>
    private static GameObject Mine(Vector3 at, float damage, Vector3? size = null)
    {
        var go = Box("Mine", at, size ?? new Vector3(1f, 2f, 4f), true);
        EngineHost.Set(go.AddComponent<DamageDealer>(), "damageAmount", damage);
        return go;
    }

    /// <summary>
    /// Makes a UI object under parent through EngineHost.UIObject and returns the T added to it.
    /// </summary>
    private static T Ui<T>(GameObject parent, string name) where T : Component =>
        EngineHost.UIObject(name, parent.transform).AddComponent<T>();

    /// <summary>
    /// Writes each named field in turn with EngineHost.Set; a later pair for the same field
    /// overwrites an earlier one.
    /// </summary>
    private static void Set(object target, params (string field, object value)[] fields)
    {
        foreach (var (field, value) in fields) EngineHost.Set(target, field, value);
    }

    // ActionButtonsHUD's slots are a private serialized class: fill one as the inspector does.
    private static void Slot(ActionButtonsHUD hud, string slot, GameObject root, Image icon, CanvasGroup group)
    {
        // GetValue hands back the slot object the HUD itself holds, because the slot is a class,
        // so the fields written below land in the HUD's own slot rather than in a copy.
        object button = typeof(ActionButtonsHUD).GetField(slot, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(hud);
        Set(button, ("root", root), ("icon", icon), ("pulseTarget", (RectTransform)root.transform), ("group", group));
    }

    // ---------------- Running and checking ----------------

    private static void RunUntil(Func<bool> done, float seconds)
    {
        // Steps one frame at a time until done holds, for at most seconds × 60 frames (1.5 s
        // allows 90), then fails the test if done still does not hold.
        for (int i = 0; i < seconds * 60f && !done(); i++) EngineHost.RunFrames(1);
        Assert.True(done());
    }

    private static int Beeps(AudioSource source, float seconds)
    {
        // Counts the one-shot sounds the source plays during the given time, as the growth of its
        // playedOneShots list.
        int before = source.playedOneShots.Count;
        EngineHost.RunSeconds(seconds);
        return source.playedOneShots.Count - before;
    }

    /// <summary>
    /// Passes when actual lies within tolerance of expected, both bounds included.
    /// </summary>
    private static void Near(float expected, float actual, float tolerance) =>
        Assert.InRange(actual, expected - tolerance, expected + tolerance);

    /// <summary>
    /// Compares red, green and blue to within 0.01 each; alpha is not checked.
    /// </summary>
    private static void Near(Color expected, Color actual)
    {
        Near(expected.r, actual.r, 0.01f);
        Near(expected.g, actual.g, 0.01f);
        Near(expected.b, actual.b, 0.01f);
    }

    // ---------------- Jobs ----------------

    [Fact]
    public void WasdFliesSinksTiltsSwapsParticlesAndLoops_DeadShipStops_CameraLooksAheadInsideLimits()
    {
        // Each job starts from EngineHost.Reset and creates its whole scene inside
        // EngineHost.Build before the first frame runs.
        EngineHost.Reset();
        GameObject ship = null;
        ParticleSystem thrust = null, idle = null;
        Transform cam = null;
        AudioClip idleClip = EngineHost.Clip("Idle", 2f), sideClip = EngineHost.Clip("Side", 2f), upClip = EngineHost.Clip("Up", 2f);
        EngineHost.Build(() =>
        {
            ship = Ship();
            thrust = Child(ship, "Thrust").AddComponent<ParticleSystem>();
            idle = Child(ship, "Idle").AddComponent<ParticleSystem>();
            var controller = ship.GetComponent<ShipController>();
            controller.movingParticles = new[] { thrust };
            controller.idleParticles = new[] { idle };
            Set(controller, ("idleClip", idleClip), ("horizontalClip", sideClip), ("verticalClip", upClip));
            var camera = new GameObject("Camera") { tag = "MainCamera" };
            // The camera's private maxLimites is filled as the inspector would; only the x limit
            // of 45 comes into play in this job.
            EngineHost.Set(camera.AddComponent<CamaraSeguimiento2_5D>(), "maxLimites", new Vector2(45f, 15f));
            cam = camera.transform;
        });
        var rb = ship.GetComponent<Rigidbody>();
        // Finds the ship's looping AudioSource for the given clip; First throws if the controller
        // made none for that clip.
        AudioSource Loop(AudioClip clip) => ship.GetComponentsInChildren<AudioSource>().First(s => s.clip == clip);

        // With no key held the ship drifts down at a steady 1.5 per second, so after 0.5 s from y
        // 0 it sits near -0.75, its x is untouched, and the idle effects and idle loop are on.
        EngineHost.RunSeconds(0.5f);
        Near(-0.75f, ship.transform.position.y, 0.05f);
        Near(-1.5f, rb.linearVelocity.y, 1e-3f);
        Assert.Equal(0f, ship.transform.position.x);
        Assert.True(idle.isPlaying && idle.emission.enabled && !thrust.emission.enabled);
        Assert.True(Loop(idleClip).volume > 0.3f && Loop(sideClip).volume < 0.01f);

        EngineHost.Press("w");
        EngineHost.Press("d");
        EngineHost.RunSeconds(1f);
        Vector3 v = rb.linearVelocity;
        // With W and D held and the constant 1.5 sink added back, the velocity has length 14 and
        // equal x and y parts, so the diagonal comes to 14 / √2 ≈ 9.9 on each axis.
        Near(14f, new Vector3(v.x, v.y + 1.5f, 0f).magnitude, 0.01f);
        Near(v.x, v.y + 1.5f, 0.01f);
        // Moving right and up tilts the ship's up vector toward +x and +z, and switches the
        // particles and the loud loops over to thrust.
        Assert.True(ship.transform.up.x > 0.1f && ship.transform.up.z > 0.1f);
        Assert.True(thrust.isPlaying && thrust.emission.enabled && !idle.emission.enabled);
        Assert.True(Loop(sideClip).volume > 0.7f && Loop(upClip).volume > 0.7f && Loop(idleClip).volume < 0.25f);

        EngineHost.Release("w");
        EngineHost.RunSeconds(1f);
        // With only D held, the camera leads the ship by more than 0.3 along x.
        Assert.True(cam.position.x > ship.transform.position.x + 0.3f);
        EngineHost.RunSeconds(2f);
        Assert.True(ship.transform.position.x > 40f);
        // The camera stops where the right edge of its view reaches the 45 limit: at distance 10
        // with a 60° vertical field and a 16:9 view, half the width is 10·tan 30°·16/9 ≈ 10.26, so
        // x ≈ 34.74, and z stays at -10.
        Near(45f - 10f * Mathf.Tan(30f * Mathf.Deg2Rad) * 16f / 9f, cam.position.x, 0.05f);
        Near(-10f, cam.position.z, 1e-3f);

        // A deadly hit: 1.2 s later the ship has stopped along x, shows its idle effects, and all
        // three engine loops are silent.
        ship.GetComponent<PlayerHealth>().TakeDamage(1000f);
        EngineHost.RunSeconds(1.2f);
        Near(0f, rb.linearVelocity.x, 1e-3f);
        Assert.True(idle.emission.enabled && !thrust.emission.enabled);
        Assert.All(new[] { idleClip, sideClip, upClip }, c => Assert.Equal(0f, Loop(c).volume));
    }

    [Fact]
    public void ThrustBurnsFuel_EmptyTankDrainsHealthSlowsAndBeepsFaster_CanRefillsUnlessFull()
    {
        EngineHost.Reset();
        GameObject ship = null, fullCan = null, can = null;
        AudioClip beep = EngineHost.Clip("Beep", 0.1f);
        EngineHost.Build(() =>
        {
            // Walls at 1.5 and -5 box the ship in; the first can overlaps the ship at the origin,
            // and the second waits at x -4, just right of the left wall's face at -4.5.
            Floor();
            Wall(1.5f);
            Wall(-5f);
            ship = Ship();
            Set(ship.GetComponent<PlayerFuel>(), ("burnRate", 40f), ("lowFuelAlarmClip", beep));
            fullCan = Pickup<FuelCollectible>(Vector3.zero);
            can = Pickup<FuelCollectible>(new Vector3(-4f, 0f, 0f));
        });
        var fuel = ship.GetComponent<PlayerFuel>();
        var health = ship.GetComponent<PlayerHealth>();
        var alarm = ship.GetComponent<AudioSource>();

        EngineHost.RunFrames(2);
        // Two frames inside a can with a full tank leave the can in place and the tank at 100.
        Assert.True(fullCan != null);
        Assert.Equal(100f, fuel.CurrentFuel);

        // Thrusting into the wall burns fuel without going anywhere.
        EngineHost.Press("d");
        EngineHost.RunSeconds(1f);
        // At burnRate 40, one second of thrust leaves 100 - 40 = 60.
        Near(60f, fuel.CurrentFuel, 1.5f);
        RunUntil(() => fuel.CurrentFuel <= 25f, 1.5f);
        EngineHost.Release("d");
        // Idling at 25 or less, the low-fuel beeps are counted over 2 s so they can be compared
        // with the empty-tank rate.
        int lowBeeps = Beeps(alarm, 2f);

        EngineHost.Press("d");
        RunUntil(() => fuel.IsDepleted, 1f);
        EngineHost.Release("d");
        float before = health.CurrentHealth;
        // With the tank empty, 2 s cost 10 health, a drain of 5 per second, and the alarm must
        // beep at least three times as often as it did at low fuel.
        int emptyBeeps = Beeps(alarm, 2f);
        Near(before - 10f, health.CurrentHealth, 0.2f);
        Assert.True(lowBeeps >= 1 && emptyBeeps >= 3 * lowBeeps, $"beeps low {lowBeeps}, empty {emptyBeeps}");

        EngineHost.Press("a");
        EngineHost.RunSeconds(0.5f);
        // Empty, the ship flies left at 2.8, a fifth of the 14 speed measured in the flying job.
        Near(-2.8f, ship.GetComponent<Rigidbody>().linearVelocity.x, 1e-3f);
        RunUntil(() => can == null, 2f);
        EngineHost.Release("a");
        // The can lifts the tank to about 29, above the level where the beeps were counted, so
        // over the next 0.5 s no beep sounds and health holds.
        Near(29f, fuel.CurrentFuel, 1f);
        float after = health.CurrentHealth;
        Assert.Equal(0, Beeps(alarm, 0.5f));
        Assert.Equal(after, health.CurrentHealth);
    }

    [Fact]
    public void HitsCostHealthAndFlash_HardCrashCostsMore_RepairKitHealsUnlessFull_DeathExplodesAndEndsGame()
    {
        EngineHost.Reset();
        GameObject ship = null, fullKit = null, kit = null, explosion = null;
        EngineHost.Build(() =>
        {
            new GameObject("GameManager").AddComponent<GameManager>();
            Floor();
            Wall(1.5f);
            Wall(-11f);
            // The mine spans x -11 to -9 and y 3.5 to 4.5, and its 200 damage is more than the 100
            // health the ship starts with; the ship reaches it only by climbing next to the left
            // wall.
            Mine(new Vector3(-10f, 4f, 0f), 200f, new Vector3(2f, 1f, 4f));
            ship = Ship(typeof(ShipCollisionHandler));
            explosion = Child(ship, "Explosion");
            explosion.AddComponent<ParticleSystem>();
            // PlayerHealth is handed the explosion child and the model it acts on when the ship
            // dies.
            Set(ship.GetComponent<PlayerHealth>(), ("explosionChildObject", explosion), ("shipVisualModel", ship.transform.Find("Model").gameObject));
            fullKit = Pickup<HealthCollectible>(Vector3.zero);
            kit = Pickup<HealthCollectible>(new Vector3(-5f, 0f, 0f));
        });
        var health = ship.GetComponent<PlayerHealth>();
        var model = ship.GetComponentInChildren<MeshRenderer>();

        EngineHost.RunFrames(2);
        Assert.True(fullKit != null);

        EngineHost.Press("d");
        // Thrusting right across the 0.5 gap into the wall costs a little health and turns the
        // model red; 1.6 s later it is white again.
        RunUntil(() => health.CurrentHealth < 100f, 1f);
        EngineHost.Release("d");
        float soft = 100f - health.CurrentHealth;
        Near(Color.red, model.material.color);
        EngineHost.RunSeconds(1.6f);
        Near(Color.white, model.material.color);

        EngineHost.Press("a");
        // Flying left, the ship passes the kit at -5, which restores full health, then meets the
        // wall face at -10.5 after a longer run; this crash must cost more than twice the short
        // bump.
        RunUntil(() => kit == null, 2f);
        Assert.Equal(100f, health.CurrentHealth);
        RunUntil(() => health.CurrentHealth < 100f, 2f);
        EngineHost.Release("a");
        float hard = 100f - health.CurrentHealth;
        Assert.True(soft > 0f && hard > 2f * soft, $"soft {soft}, hard {hard}");

        // Once the flash has passed, W lifts the ship into the mine: the model is hidden, the
        // explosion is detached from the ship and playing, and GameManager reports GameOver.
        EngineHost.RunSeconds(1.6f);
        EngineHost.Press("w");
        RunUntil(() => !model.gameObject.activeInHierarchy, 2f);
        Assert.True(explosion.activeInHierarchy && explosion.transform.parent == null);
        Assert.True(explosion.GetComponent<ParticleSystem>().isPlaying);
        Assert.Equal(GameState.GameOver, GameManager.Instance.CurrentState);
    }

    [Fact]
    public void StarsAddToCountCappedAtLevelTotalAndPoints()
    {
        EngineHost.Reset();
        GameObject ship = null;
        var stars = new GameObject[3];
        EngineHost.Build(() =>
        {
            Floor();
            ship = Ship();
            EngineHost.Set(ship.GetComponent<PlayerScore>(), "totalStarsInLevel", 2);
            for (int i = 0; i < 3; i++) stars[i] = Pickup<StarCollectible>(new Vector3(2f + 2f * i, 0f, 0f));
        });
        EngineHost.Press("d");
        EngineHost.RunSeconds(1.2f);
        var score = ship.GetComponent<PlayerScore>();
        // Stars at x 2, 4 and 6 are all reached within 1.2 s and destroyed, yet the count stops at
        // the level total of 2 while the points come to 300.
        Assert.All(stars, s => Assert.True(s == null));
        Assert.Equal(2, score.CurrentStars);
        Assert.Equal(300, score.CurrentPoints);
    }

    [Fact]
    public void HudFollowsHealthFuelAndStars_LowFuelWarningBlinksAllIconsTogether_DeathHidesIt()
    {
        EngineHost.Reset();
        var shader = EngineHost.Shader("HUD", "_BaseColor", "_EmissionColor");
        var iconMaterialA = new Material(shader);
        GameObject ship = null, warning = null;
        Slider healthBar = null, fuelBar = null;
        Image healthFill = null, fuelFill = null;
        Image[] a = null, b = null;
        TextMeshProUGUI stars = null, healthText = null, fuelText = null;
        EngineHost.Build(() =>
        {
            Floor();
            ship = Ship();
            // Fuel burns fast and immunity is short, so both mines in the path land their hits
            // within the test.
            EngineHost.Set(ship.GetComponent<PlayerFuel>(), "burnRate", 50f);
            EngineHost.Set(ship.GetComponent<PlayerHealth>(), "invincibilityDuration", 0.2f);
            Pickup<StarCollectible>(new Vector3(4f, 0f, 0f));
            Mine(new Vector3(8f, 0f, 0f), 60f);
            Mine(new Vector3(32f, 0f, 0f), 100f);

            var canvas = EngineHost.UIObject("HUD");
            healthBar = Ui<Slider>(canvas, "HealthBar");
            fuelBar = Ui<Slider>(canvas, "FuelBar");
            healthFill = Ui<Image>(canvas, "HealthFill");
            fuelFill = Ui<Image>(canvas, "FuelFill");
            healthFill.material = new Material(shader);
            fuelFill.material = new Material(shader);
            stars = Ui<TextMeshProUGUI>(canvas, "Stars");
            healthText = Ui<TextMeshProUGUI>(canvas, "Health");
            fuelText = Ui<TextMeshProUGUI>(canvas, "Fuel");
            warning = EngineHost.UIObject("LowFuel", canvas.transform);
            a = new[] { Ui<Image>(warning, "A1"), Ui<Image>(warning, "A2"), Ui<Image>(warning, "A3") };
            b = new[] { Ui<Image>(warning, "B1"), Ui<Image>(warning, "B2") };
            // The A icon list holds a null entry among its three real icons.
            Set(canvas.AddComponent<PlayerHUD>(), ("healthBar", healthBar), ("healthFill", healthFill), ("fuelBar", fuelBar),
                ("fuelFill", fuelFill), ("lowFuelWarningContainer", warning), ("warningIconsA", new[] { a[0], null, a[1], a[2] }), ("warningMaterialA", iconMaterialA),
                ("warningIconsB", b), ("warningMaterialB", new Material(shader)), ("starsText", stars),
                ("healthValueText", healthText), ("fuelValueText", fuelText));
        });
        var fuel = ship.GetComponent<PlayerFuel>();
        Color Base(Image i) => i.material.GetColor("_BaseColor");

        EngineHost.RunFrames(2);
        // At the start the texts read 100 / 100 and 0 / 3 stars, both bars are full, the health
        // fill is green, the fuel fill is blue and the warning is hidden.
        Assert.Equal("100 / 100", healthText.text);
        Assert.Equal("100 / 100", fuelText.text);
        Assert.Equal("0 / 3", stars.text);
        Assert.Equal(1f, healthBar.value);
        Assert.Equal(1f, fuelBar.value);
        Near(new Color(0.2f, 0.8f, 0.2f), Base(healthFill));
        Near(new Color(0.2f, 0.5f, 0.9f), Base(fuelFill));
        Assert.False(warning.activeSelf);

        EngineHost.Press("d");
        EngineHost.RunSeconds(1.6f);
        // After 1.6 s flying right, the star at 4 is counted and the 60-damage mine at 8 leaves
        // health at 40 with the bar at 0.4; fuel below 23 shows rounded, its bar reads fuel / 100
        // and its fill is orange, and the warning is up.
        Assert.Equal("1 / 3", stars.text);
        Assert.Equal("40 / 100", healthText.text);
        Near(0.4f, healthBar.value, 1e-4f);
        Near(new Color(0.55f, 0.45f, 0.15f), Base(healthFill));
        Assert.True(fuel.CurrentFuel < 23f);
        Assert.Equal($"{Mathf.RoundToInt(fuel.CurrentFuel)} / 100", fuelText.text);
        Near(fuel.CurrentFuel / 100f, fuelBar.value, 1e-4f);
        Near(new Color(0.9f, 0.5f, 0.1f), Base(fuelFill));
        Assert.True(warning.activeSelf);

        // The HUD gives the A icons one shared copy of warningMaterialA instead of the asset
        // itself, so the blink writes its colours to that copy.
        Material shared = a[0].material;
        Assert.NotSame(iconMaterialA, shared);
        Assert.All(a, i => Assert.Same(shared, i.material));
        float lowest = 1f, highest = 0f;
        // Over 20 frames, A's green swings by more than 0.5 while A's and B's greens sum to 1 in
        // each sampled frame, so the two groups blink in opposite phase.
        for (int f = 0; f < 20; f++)
        {
            EngineHost.RunFrames(1);
            float g = shared.GetColor("_BaseColor").g;
            lowest = Mathf.Min(lowest, g);
            highest = Mathf.Max(highest, g);
            Near(1f, g + Base(b[1]).g, 1e-3f);
        }
        Assert.True(highest - lowest > 0.5f);

        // The 100-damage mine at 32 finishes the ship; death hides the warning and the health text
        // reads 0 / 100.
        RunUntil(() => ship.GetComponent<PlayerHealth>().IsDead, 3f);
        Assert.False(warning.activeSelf);
        Assert.Equal("0 / 100", healthText.text);
    }

    [Fact]
    public void EDashesAlongXSpendingRightmostChargeAndPulsesButton_NoChargesNoDash_SlotDims()
    {
        EngineHost.Reset();
        var shader = EngineHost.Shader("Neon", "_EmissionColor");
        GameObject ship = null;
        var charges = new Slider[2];
        RectTransform button = null;
        CanvasGroup slot = null;
        EngineHost.Build(() =>
        {
            Floor();
            ship = Ship(typeof(DashPowerUp));
            var canvas = EngineHost.UIObject("HUD");
            for (int i = 0; i < 2; i++)
            {
                charges[i] = Ui<Slider>(canvas, "Charge" + i);
                var fill = Ui<Image>(charges[i].gameObject, "Fill");
                fill.material = new Material(shader);
                charges[i].fillRect = (RectTransform)fill.transform;
            }
            // The sliders go in as a List, index 0 then index 1, and each dash lasts 0.3 s.
            Set(ship.GetComponent<DashPowerUp>(), ("chargeSliders", new List<Slider>(charges)), ("dashDuration", 0.3f));
            var root = EngineHost.UIObject("DashButton", canvas.transform);
            slot = root.AddComponent<CanvasGroup>();
            button = (RectTransform)root.transform;
            Slot(canvas.AddComponent<ActionButtonsHUD>(), "dashButton", root, root.AddComponent<Image>(), slot);
        });
        var rb = ship.GetComponent<Rigidbody>();

        EngineHost.RunFrames(2);
        // Tapping E scales the HUD's dash button up at once.
        EngineHost.Tap("e");
        Assert.True(button.localScale.x > 1f);
        EngineHost.RunSeconds(0.1f);
        // During the dash the ship moves at 35 along x, and only charge 1, the rightmost, is being
        // spent.
        Near(35f, rb.linearVelocity.x, 1e-3f);
        Assert.True(charges[1].value < 1f && charges[0].value == 1f);
        EngineHost.RunSeconds(0.4f);
        // 35 × 0.3 s = 10.5 units; afterwards the spent charge's fill is hidden while the other
        // one stays shown.
        Near(10.5f, ship.transform.position.x, 1f);
        Assert.False(charges[1].fillRect.gameObject.activeSelf);
        Assert.True(charges[0].fillRect.gameObject.activeSelf);

        // A second dash uses charge 0 and carries the ship past x 18.
        EngineHost.Tap("e");
        EngineHost.RunSeconds(0.5f);
        Assert.False(charges[0].fillRect.gameObject.activeSelf);
        float x = ship.transform.position.x;
        Assert.True(x > 18f);
        // With no charges left, E moves nothing and the dash slot fades to alpha 0.35.
        EngineHost.Tap("e");
        EngineHost.RunSeconds(0.5f);
        Near(x, ship.transform.position.x, 1e-3f);
        Near(0.35f, slot.alpha, 1e-3f);
    }

    [Fact]
    public void SpaceShrinksOverStepsAndSlows_GrowRefusedInsideGateLiftedOutside_PowerUpScalesOnce()
    {
        EngineHost.Reset();
        AudioClip shrink = EngineHost.Clip("Shrink", 0.3f), grow = EngineHost.Clip("Grow", 0.3f), blocked = EngineHost.Clip("Blocked", 0.3f);
        Sprite shrinkIcon = EngineHost.Sprite("ShrinkIcon"), growIcon = EngineHost.Sprite("GrowIcon");
        GameObject ship = null, powerUp = null;
        BoxCollider lower = null, upper = null;
        Image icon = null;
        RectTransform button = null;
        EngineHost.Build(() =>
        {
            Floor();
            ship = Ship(typeof(ShipScaler));
            Set(ship.GetComponent<ShipScaler>(), ("shrinkClip", shrink), ("growClip", grow), ("blockedClip", blocked));
            // A wall from x 3 to 9 whose opening spans y -0.5 to 0.3: too low for the ship at full size.
            var gate = new GameObject("Gate");
            // The gap is measured from the gate's own y: bottom -1.5 + (1.4 - 0.4) = -0.5 and top
            // -1.5 + (1.4 + 0.4) = 0.3, which the block bounds below confirm.
            gate.transform.position = new Vector3(6f, -1.5f, 0f);
            lower = Child(gate, "Lower").AddComponent<BoxCollider>();
            upper = Child(gate, "Upper").AddComponent<BoxCollider>();
            Set(gate.AddComponent<ScaleGate>(), ("lowerBlock", lower.transform), ("upperBlock", upper.transform), ("length", 6f),
                ("depth", 4f), ("totalHeight", 10f), ("gapCenter", 1.4f), ("gapHeight", 0.8f));
            powerUp = Box("PowerUp", new Vector3(20f, 0f, 0f), Vector3.one, true);
            powerUp.AddComponent<ScalePowerUp>();
            var canvas = EngineHost.UIObject("HUD");
            var hud = canvas.AddComponent<ActionButtonsHUD>();
            var root = EngineHost.UIObject("ScaleButton", canvas.transform);
            icon = root.AddComponent<Image>();
            button = (RectTransform)root.transform;
            // The scale slot gets no CanvasGroup.
            Slot(hud, "scaleButton", root, icon, null);
            Set(hud, ("shrinkSprite", shrinkIcon), ("growSprite", growIcon));
        });
        var scale = ship.transform;
        // The last one-shot played by any AudioSource on the ship or its children, or null if none
        // has played.
        AudioClip LastSound() => ship.GetComponentsInChildren<AudioSource>().SelectMany(s => s.playedOneShots).LastOrDefault();

        EngineHost.RunFrames(2);
        Near(-0.5f, lower.bounds.max.y, 1e-4f);
        Near(0.3f, upper.bounds.min.y, 1e-4f);
        Assert.Same(shrinkIcon, icon.sprite);

        // Space starts the shrink: the shrink sound plays, the button icon switches to grow and
        // the button pulses.
        EngineHost.Tap("space");
        Assert.Equal(shrink, LastSound());
        Assert.Same(growIcon, icon.sprite);
        Assert.True(button.localScale.x > 1f);
        // After 3 frames the scale is only part of the way down; 0.3 s later it rests at 0.35,
        // small enough for the 0.8 opening.
        EngineHost.RunFrames(3);
        Assert.InRange(scale.localScale.x, 0.4f, 0.99f);
        EngineHost.RunSeconds(0.3f);
        Near(0.35f, scale.localScale.x, 1e-4f);

        EngineHost.Press("d");
        EngineHost.RunSeconds(0.8f);
        // Small, the ship flies right at 11.2, which is 0.8 of 14, and it is inside the gate
        // between x 3.5 and 8.5.
        Near(11.2f, ship.GetComponent<Rigidbody>().linearVelocity.x, 1e-3f);
        Assert.InRange(scale.position.x, 3.5f, 8.5f);
        // Growing inside the gate is refused: the blocked sound plays and the button's anchored x
        // is no longer 0.
        EngineHost.Tap("space");
        Assert.Equal(blocked, LastSound());
        Assert.NotEqual(0f, button.anchoredPosition.x);
        EngineHost.RunSeconds(0.3f);
        EngineHost.Release("d");
        EngineHost.RunSeconds(1.2f);
        Assert.True(scale.position.x > 9.5f);
        Near(0.35f, scale.localScale.x, 1e-4f);

        // Past x 9.5 the grow goes through: the grow sound plays, the ship is raised above y 0,
        // and it is back at scale 1 after 0.3 s.
        EngineHost.Tap("space");
        Assert.Equal(grow, LastSound());
        Assert.True(scale.position.y > 0f);
        EngineHost.RunSeconds(0.3f);
        Near(1f, scale.localScale.x, 1e-4f);

        EngineHost.Press("d");
        // Flying into the power-up at x 20 sets the scale to 0.5.
        RunUntil(() => powerUp == null, 2f);
        EngineHost.RunSeconds(0.3f);
        Near(0.5f, scale.localScale.x, 1e-4f);
    }

    // ---------------- Rules the jobs rest on ----------------

    [Fact]
    public void Health_ImmunityAfterHitIgnoresTheNextHitButNotTheFuelDrain()
    {
        EngineHost.Reset();
        GameObject ship = null;
        EngineHost.Build(() =>
        {
            Floor();
            ship = Ship();
            EngineHost.Set(ship.GetComponent<PlayerFuel>(), "startFuel", 0f);
            Mine(new Vector3(1.2f, 0f, 0f), 10f);
            Mine(new Vector3(2.2f, 0f, 0f), 10f);
            Mine(new Vector3(7.2f, 0f, 0f), 10f);
        });
        var health = ship.GetComponent<PlayerHealth>();

        // The empty ship crawls through two mines in a row, then a third after the window; the drain
        // (from the second frame, when thrust first registers) keeps running throughout.
        EngineHost.Press("d");
        EngineHost.RunSeconds(1.2f);
        // By 1.2 s there is one 10-point hit, because the second mine arrives inside the immunity
        // window: 90 - 5 × 1.183 ≈ 84.08.
        Near(90f - 5f * (1.2f - 1f / 60f), health.CurrentHealth, 0.1f);
        EngineHost.RunSeconds(1.8f);
        // The third mine lands a second hit: 80 - 5 × 2.983 ≈ 65.08.
        Near(80f - 5f * (3f - 1f / 60f), health.CurrentHealth, 0.1f);
    }
}
