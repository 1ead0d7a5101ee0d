/*
 * Builds small physics scenes in code and runs them frame by frame through EngineHost to check
 * each hazard end to end: where it aims, when it fires, which effects play and how much
 * PlayerHealth it takes. BallisticPredictor and PredictiveSolver are also checked on their own
 * maths. Helpers make ships, boxes and child transforms, and EngineHost.Set fills the components'
 * fields by name inside EngineHost.Build before the first frame runs. Every test opens with
 * EngineHost.Reset, and the scene tests end by asserting that no logged line starts with Error.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

// The hazards that hurt the ship: the missile turret, the homing missile, the lasers and the drone swarm.
public class HazardTests
{
    // A ship as the levels have it: tagged Player, with health, a body (no gravity here) and a box.
    private static PlayerHealth Ship(Vector3 position, Vector3 size)
    {
        // With gravity off the body holds its height, so it moves only when a test sets its
        // position or velocity or, with ShipController added, presses a key.
        var ship = new GameObject("Ship") { tag = "Player" };
        ship.transform.position = position;
        ship.AddComponent<Rigidbody>().useGravity = false;
        ship.AddComponent<BoxCollider>().size = size;
        return ship.AddComponent<PlayerHealth>();
    }

    /// <summary>
    /// The parent is set first, with worldPositionStays false, and the world position after that,
    /// so a child box such as the wing still sits at the given world point.
    /// </summary>
    private static GameObject Box(string name, Vector3 position, Vector3 size, Transform parent = null)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
        go.transform.position = position;
        go.AddComponent<BoxCollider>().size = size;
        return go;
    }

    /// <summary>
    /// Unlike Box, the offset is local, so a child follows its parent's turn: FP0 at (-0.5, 0, 0.5)
    /// stays left of and ahead of whichever way its parent faces.
    /// </summary>
    private static Transform Child(string name, Transform parent, Vector3 localPosition)
    {
        var t = new GameObject(name).transform;
        t.SetParent(parent, false);
        t.localPosition = localPosition;
        return t;
    }

    /// <summary>
    /// Checks done before each frame and once more after the last, so a condition that already
    /// holds costs no frame. The budget is maxSeconds at 60 frames, so 3 gives 180. It returns
    /// false if the condition never held.
    /// </summary>
    private static bool RunUntil(Func<bool> done, float maxSeconds)
    {
        for (int i = 0; i < Mathf.RoundToInt(maxSeconds * 60f); i++)
        {
            if (done()) return true;
            EngineHost.RunFrames(1);
        }
        return done();
    }

    /// <summary>
    /// Effects are found by the name of their parent object rather than the system's own name, and
    /// only active systems that are playing count.
    /// </summary>
    private static bool EffectPlaying(string rootName) =>
        UnityEngine.Object.FindObjectsByType<ParticleSystem>(FindObjectsInactive.Exclude)
            .Any(p => p.transform.parent != null && p.transform.parent.name == rootName && p.isPlaying);

    /// <summary>
    /// Clamping the dot product stops rounding on nearly parallel vectors from pushing it just past
    /// 1, where Math.Acos returns NaN and every angle comparison would fail.
    /// </summary>
    private static float Angle(Vector3 a, Vector3 b) =>
        (float)Math.Acos(Mathf.Clamp(Vector3.Dot(a.normalized, b.normalized), -1f, 1f)) * Mathf.Rad2Deg;

    private static void NoErrors() => Assert.DoesNotContain(EngineHost.Logs, l => l.StartsWith("Error"));

    // Without fire points the launcher itself fires.
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void TurretLeadsTheMovingShipFiresMissilesThatHurtIt(bool firePoints)
    {
        EngineHost.Reset();
        // The prefab holds only BallisticMissile, and the missiles fired are counted by searching
        // for active BallisticMissile objects.
        var missile = EngineHost.Prefab("Missile", go => go.AddComponent<BallisticMissile>());
        MissileLauncher launcher = null;
        Transform stand = null;
        PlayerHealth ship = null;
        EngineHost.Build(() =>
        {
            Box("Ground", new Vector3(0f, -0.5f, 0f), new Vector3(200f, 1f, 200f));
            // The ship starts 40 to the left of the turret and 20 beyond it. The aim check below
            // expects it to be moving toward larger x.
            ship = Ship(new Vector3(-40f, 1f, 20f), Vector3.one);
            ship.gameObject.AddComponent<ShipController>();
            var turret = new GameObject("Turret");
            stand = Child("Stand", turret.transform, new Vector3(0f, 1f, 0f));
            var arm = Child("Arm", stand, new Vector3(0f, 1f, 0f));
            launcher = turret.AddComponent<MissileLauncher>();
            EngineHost.Set(launcher, "standArm", stand);
            EngineHost.Set(launcher, "rocketLauncher", arm);
            // With firePoints unset, the false case runs the fallback named in the comment above.
            // In both cases GetLaunchOrigin gives the point the aim is measured from.
            if (firePoints) EngineHost.Set(launcher, "firePoints", new[] { Child("FP0", arm, new Vector3(-0.5f, 0f, 0.5f)), Child("FP1", arm, new Vector3(0.5f, 0f, 0.5f)) });
            EngineHost.Set(launcher, "target", ship.transform);
            EngineHost.Set(launcher, "missilePrefab", missile.GetComponent<BallisticMissile>());
            EngineHost.Set(launcher, "shotsPerBurst", 2);
        });
        // It flies as in a level: D held, 60 frames a second.
        EngineHost.Press("d");

        Assert.True(RunUntil(() => UnityEngine.Object.FindObjectsByType<BallisticMissile>(FindObjectsInactive.Exclude).Length > 0, 3f));
        // On aim: the stand faces the intercept point, which lies ahead of the moving ship.
        Assert.True(launcher.IsAligned);
        Vector3 aim = launcher.Solution.aimPoint;
        Vector3 toAim = aim - launcher.GetLaunchOrigin();
        // Only the horizontal part of the line to the aim point is compared with stand.forward, so
        // the climb of the arc does not count against the stand's facing. The tolerance is 3
        // degrees.
        Assert.True(Angle(new Vector3(toAim.x, 0f, toAim.z), stand.forward) < 3f);
        // More than 3 units ahead on x, which aiming at the ship's present position would not
        // give.
        Assert.True(aim.x > ship.transform.position.x + 3f);
        Assert.True(EffectPlaying("MissileMuzzleFX"));
        Assert.Equal(100f, ship.CurrentHealth);

        // The missile climbs its parabola and comes down on the moving ship: a direct hit costs the full 30.
        var first = UnityEngine.Object.FindObjectsByType<BallisticMissile>(FindObjectsInactive.Exclude)[0];
        // Half a second later both shots of the two-shot burst exist, and the first has climbed
        // above y = 5 on its way to a ship flying at height 1.
        EngineHost.RunSeconds(0.5f);
        var burst = UnityEngine.Object.FindObjectsByType<BallisticMissile>(FindObjectsInactive.Exclude);
        Assert.Equal(2, burst.Length);
        Assert.True(first.transform.position.y > 5f);
        Assert.True(RunUntil(() => ship.CurrentHealth < 100f, 5f));
        // Exactly 30 off 100, to two places: a direct hit takes the full centre damage and not a
        // fall-off value.
        Assert.Equal(70f, ship.CurrentHealth, 2);
        Assert.True(EffectPlaying("MissileExplosionFX"));
        EngineHost.RunSeconds(1f);
        // Comparing with null works on destroyed engine objects because UnityEngine.Object
        // overloads equality, so this checks that every missile of the burst is gone.
        Assert.All(burst, m => Assert.True(m == null));
        NoErrors();
    }

    [Fact]
    public void HomingMissileSteersToTheInterceptAndHurtsTheShip()
    {
        EngineHost.Reset();
        // Copies of this prefab appear as Boom(Clone), and that is how the test counts the
        // explosions.
        var boom = EngineHost.Prefab("Boom");
        var prefab = EngineHost.Prefab("Homing", go =>
        {
            EngineHost.Set(go.AddComponent<PredictiveMissile>(), "explosionEffectPrefab", boom);
            go.AddComponent<SphereCollider>().radius = 0.25f;
        });
        PlayerHealth ship = null;
        EngineHost.Build(() =>
        {
            // A ship of two colliders: the missile touches both in one step and still explodes once.
            ship = Ship(new Vector3(15f, 0f, 0f), Vector3.one);
            Box("Wing", ship.transform.position, new Vector3(1f, 1f, 1.2f), ship.transform);
        });
        var shipRb = ship.GetComponent<Rigidbody>();
        // The ship is 15 along +x from the missile's launch point and crosses it at 3 units a
        // second along z. The missile faces +x from the origin, so it must turn to lead the ship.
        shipRb.linearVelocity = new Vector3(0f, 0f, 3f);

        var missile = UnityEngine.Object.Instantiate(prefab.GetComponent<PredictiveMissile>(), Vector3.zero, Quaternion.LookRotation(Vector3.right));
        // The 20 passed here is the same speed the assertion below gives PredictiveSolver, so both
        // compute one intercept.
        missile.Initialize(ship.transform, shipRb, 20f);
        EngineHost.RunSeconds(0.25f);

        // It points at the intercept, ahead of where the ship is now.
        Vector3 pos = missile.transform.position;
        Assert.True(PredictiveSolver.CalculateInterceptionPoint(pos, ship.transform.position, shipRb.linearVelocity, 20f, out Vector3 intercept));
        Assert.True(Angle(missile.transform.forward, intercept - pos) < 2f);
        // The heading must lie within 2 degrees of the intercept and more than 4 degrees off the
        // ship's present position, which tells leading apart from chasing.
        Assert.True(Angle(missile.transform.forward, ship.transform.position - pos) > 4f);

        Assert.True(RunUntil(() => missile == null, 1f));
        // 75 left means one 25-point hit, although the sphere reached both the ship's box and the
        // wing in the same step.
        Assert.Equal(75f, ship.CurrentHealth, 3);
        Assert.Single(UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsInactive.Exclude), t => t.name == "Boom(Clone)");
        NoErrors();
    }

    [Fact]
    public void TurretBeamsStopAtFirstHitAndBurn_Laser3DDrawsToHit_BoltDiesOnContact()
    {
        EngineHost.Reset();
        TurretLaser turret = null;
        Transform head = null;
        LineRenderer left = null, right = null, beam3d = null;
        PlayerHealth ship = null;
        GameObject bolt = null;
        EngineHost.Build(() =>
        {
            // The ship is 3 wide: it spans x from -1.5 to 1.5 and z from 9.5 to 10.5. Both beams,
            // Laser3D and the bolt all meet this one box.
            ship = Ship(new Vector3(0f, 0f, 10f), new Vector3(3f, 1f, 1f));
            // The wall spans x from -0.8 to -0.2 and z from 4.8 to 5.2, so it stands only in the
            // left fire point's path.
            Box("Wall", new Vector3(-0.5f, 0f, 5f), new Vector3(0.6f, 1f, 0.4f));
            var root = new GameObject("LaserTurret");
            head = Child("Head", root.transform, Vector3.zero);
            // The head starts turned 60 degrees away, so the test can see it swing round to +z.
            head.rotation = Quaternion.Euler(0f, -60f, 0f);
            var fp0 = Child("FP0", head, new Vector3(-0.5f, 0f, 0.5f));
            var fp1 = Child("FP1", head, new Vector3(0.5f, 0f, 0.5f));
            left = fp0.gameObject.AddComponent<LineRenderer>();
            right = fp1.gameObject.AddComponent<LineRenderer>();
            left.material = new Material((Shader)null);
            right.material = new Material((Shader)null);
            turret = root.AddComponent<TurretLaser>();
            EngineHost.Set(turret, "head", head);
            EngineHost.Set(turret, "firePoints", new[] { fp0, fp1 });
            EngineHost.Set(turret, "laserRenderers", new[] { left, right });
            // A shot every second, half a second of charge, then a one-second beam. The final
            // health check covers exactly one beam.
            EngineHost.Set(turret, "fireInterval", 1f);
            EngineHost.Set(turret, "chargeDuration", 0.5f);
            EngineHost.Set(turret, "laserDuration", 1f);

            var emitter = new GameObject("Laser3D");
            emitter.transform.position = new Vector3(1f, 0f, 20f);
            // Facing -z from (1, 0, 20), the ray meets the ship's far face at z = 10.5, the end
            // point asserted below.
            emitter.transform.rotation = Quaternion.LookRotation(Vector3.back);
            beam3d = emitter.AddComponent<LineRenderer>();
            beam3d.material = new Material((Shader)null);
            var laser = emitter.AddComponent<Laser3D>();
            laser.puntoInicio = emitter.transform;
            // ~0 sets every bit of capasAfectadas.
            laser.capasAfectadas = ~0;

            bolt = new GameObject("Bolt");
            // At x = -1 the bolt is inside the ship's x range, so flying straight along -z it
            // reaches the face at z = 10.5.
            bolt.transform.position = new Vector3(-1f, 0f, 16f);
            bolt.transform.rotation = Quaternion.LookRotation(Vector3.back);
            var sc = bolt.AddComponent<SphereCollider>();
            sc.radius = 0.2f;
            // As a trigger the sphere reports contact but gets no physical collision response.
            sc.isTrigger = true;
            bolt.AddComponent<LaserProjectile>();
        });

        // Laser3D draws to the ship's far face and reports the touch; the bolt flies, then dies on the ship.
        EngineHost.RunSeconds(0.25f);
        Assert.Equal(new Vector3(1f, 0f, 10.5f), beam3d.GetPosition(1));
        Assert.Contains(EngineHost.Logs, l => l.Contains("tocó al jugador"));
        // Past z = 12 after 0.25 s means over 16 units a second, and by 0.4 s the bolt must have
        // been destroyed on the ship.
        Assert.True(bolt != null && bolt.transform.position.z < 12f);
        EngineHost.RunSeconds(0.15f);
        Assert.True(bolt == null);

        // The head has turned to the ship; firing, one beam stops at the wall, the other on the ship.
        EngineHost.RunSeconds(1.6f);
        // Two seconds in, the head must point along +z to within half a degree, after starting at
        // -60.
        Assert.True(Angle(head.forward, Vector3.forward) < 0.5f);
        Assert.True(left.enabled && right.enabled);
        // The left beam ends at the wall's near face, z = 4.8. The right beam passes the wall and
        // ends at the ship's near face, z = 9.5.
        Assert.True(Vector3.Distance(left.GetPosition(1), new Vector3(-0.5f, 0f, 4.8f)) < 0.05f);
        Assert.True(Vector3.Distance(right.GetPosition(1), new Vector3(0.5f, 0f, 9.5f)) < 0.05f);

        // After the beam: lasers off, the ship burnt by one beam for one second.
        EngineHost.RunSeconds(1f);
        Assert.False(left.enabled || right.enabled);
        // Only the right beam reached the ship, so the 24 to 26 points lost come from one beam
        // over about a second. The range allows for frame timing.
        Assert.InRange(ship.CurrentHealth, 74f, 76f);
        NoErrors();
    }

    [Fact]
    public void DroneWakesNearShipAndWakesNeighbours_DestroyDroneWrecksIt()
    {
        EngineHost.Reset();
        SwarmManager swarm = null;
        PlayerHealth ship = null;
        DroneBoid a = null, b = null, c = null;
        EngineHost.Build(() =>
        {
            // At x = -18 the ship is 18 from drone A and inside the area, yet no drone wakes.
            ship = Ship(new Vector3(-18f, 3f, 0f), Vector3.one);
            var area = new GameObject("Swarm");
            area.transform.position = new Vector3(0f, 5f, 0f);
            swarm = area.AddComponent<SwarmManager>();
            // The box can be read right after AddComponent<SwarmManager>, so the swarm brings its
            // own. Centred at (0, 5, 0) and 40 by 10 by 40, it spans x from -20 to 20 and y from 0
            // to 10, which AreaBounds is checked against.
            area.GetComponent<BoxCollider>().size = new Vector3(40f, 10f, 40f);
            swarm.playerTarget = ship.transform;
            DroneBoid Drone(float x)
            {
                var go = new GameObject("Drone");
                go.transform.position = new Vector3(x, 3f, 0f);
                go.AddComponent<SphereCollider>().radius = 0.65f;
                return go.AddComponent<DroneBoid>();
            }
            // B is 6 from A, while C is 10 from B and 16 from A, which leaves C outside the alarm
            // A passes on.
            a = Drone(0f);
            b = Drone(6f);
            c = Drone(16f);
            c.gameObject.AddComponent<AnimContr>();
        });
        EngineHost.RunFrames(5);
        Assert.Equal(DroneBoid.DroneState.ShutDown, a.currentState);
        Assert.Equal(3, swarm.allDrones.Count);

        // The ship comes within reach of A: A wakes and alerts B; C, far from both, sleeps on.
        ship.transform.position = new Vector3(-5f, 3f, 0f);
        EngineHost.RunFrames(1);
        Assert.Equal(DroneBoid.DroneState.WakingUp, a.currentState);
        Assert.Equal(DroneBoid.DroneState.WakingUp, b.currentState);
        Assert.Equal(DroneBoid.DroneState.ShutDown, c.currentState);
        Assert.Equal(Animator.StringToHash("WakeUp"), a.GetComponent<Animator>().playedStateHash);

        // After waking they fly toward their slots around the ship.
        EngineHost.RunSeconds(1.3f);
        Assert.Equal(DroneBoid.DroneState.Active, b.currentState);
        float before = Vector3.Distance(b.transform.position, swarm.GetFormationSlot(b));
        EngineHost.RunSeconds(1f);
        Assert.True(Vector3.Distance(b.transform.position, swarm.GetFormationSlot(b)) < before - 1f);
        Assert.True(swarm.AreaBounds.Contains(b.transform.position));

        // AnimContr plays the state for its key.
        EngineHost.Tap("w");
        Assert.Equal(Animator.StringToHash("WakeUp"), c.GetComponent<Animator>().playedStateHash);

        // DestroyDrone: out of the swarm, handed to physics, falls, then removed.
        float y = a.transform.position.y;
        // DestroyDrone removes A from allDrones at once. A drop of more than 2 units in the next
        // second shows it now falls, and 5.1 s after the call the object is gone.
        a.DestroyDrone();
        Assert.Equal(DroneBoid.DroneState.Destroyed, a.currentState);
        Assert.DoesNotContain(a, swarm.allDrones);
        Assert.Equal(Animator.StringToHash("Destroyed"), a.GetComponent<Animator>().playedStateHash);
        EngineHost.RunSeconds(1f);
        Assert.True(a.transform.position.y < y - 2f);
        EngineHost.RunSeconds(4.1f);
        Assert.True(a == null);
        NoErrors();
    }

    // SolveStatic's paths: too close, out of reach, both arcs outside the angle limits, and the
    // preferred high arc too steep so the low arc is used (which must still land on the target).
    [Theory]
    [InlineData(3f, true, 40f, 80f, -1f)]
    [InlineData(300f, true, 40f, 80f, -1f)]
    [InlineData(20f, false, 40f, 80f, -1f)]
    [InlineData(20f, false, 16f, 60f, 25.02f)]
    public void BallisticSolver_RangeAndArcCases(float distance, bool adaptive, float maxSpeed, float maxAngle, float expectedAngle)
    {
        EngineHost.Reset();
        // Worked with g = 9.81 and sin 2θ = g·d / v². At 300 m, the top speed of 40 reaches only
        // 1600 / 9.81 ≈ 163 m. At 20 m with a fixed 40, 0.1226 gives arcs of 3.5° and 86.5°, and
        // the row expects no solution. With 16, 0.7664 gives 25.02° and 64.98°. The high arc is
        // past 60, so the low 25.02° is used.
        var settings = new BallisticSettings { adaptiveSpeed = adaptive, maxSpeed = maxSpeed, maxAngle = maxAngle };
        Vector3 target = new Vector3(distance, 0f, 0f);
        BallisticSolution s = BallisticPredictor.SolveStatic(Vector3.zero, target, settings);
        // An expected angle of -1 marks the rows that must come back invalid, and they stop here.
        Assert.Equal(expectedAngle > 0f, s.valid);
        if (!s.valid) return;
        Assert.Equal(expectedAngle, s.angleDeg, 1);
        // The solution is checked by flying it: after flightTime the point must be within 0.05 of
        // the target.
        Vector3 landed = BallisticPredictor.PositionAt(Vector3.zero, s.initialVelocity, settings.Gravity, s.flightTime);
        Assert.True(Vector3.Distance(landed, target) < 0.05f);
    }

    [Fact]
    public void BallisticSolver_InterceptLeadsAMovingTarget()
    {
        EngineHost.Reset();
        var settings = new BallisticSettings();
        Vector3 origin = new Vector3(0f, 2f, 0f), target = new Vector3(20f, 1f, 0f), velocity = new Vector3(0f, 0f, 4f);
        // The target is 20 away on x and one unit lower, moving 4 a second along z. The aim point
        // must be where it will be after the flight time, and the arc must pass through that
        // point.
        BallisticSolution s = BallisticPredictor.SolveIntercept(origin, target, velocity, settings);
        Assert.True(s.valid);
        Vector3 meet = target + velocity * s.flightTime;
        Assert.True(Vector3.Distance(s.aimPoint, meet) < 0.05f);
        Assert.True(Vector3.Distance(BallisticPredictor.PositionAt(origin, s.initialVelocity, settings.Gravity, s.flightTime), meet) < 0.05f);
    }

    // No future meeting (no real root, both roots past, equal speeds receding) keeps the target's
    // position; equal speeds closing take the linear path.
    [Theory]
    [InlineData(0f, 30f, 20f, false, 10f, 0f)]
    [InlineData(30f, 0f, 20f, false, 10f, 0f)]
    [InlineData(20f, 0f, 20f, false, 10f, 0f)]
    [InlineData(-20f, 0f, 20f, true, 5f, 0f)]
    public void PredictiveSolver_NoFutureMeetingCases(float vx, float vy, float speed, bool expected, float px, float py)
    {
        EngineHost.Reset();
        // Shooting from the origin at 20 at a target on (10, 0, 0). Moving sideways at 30, it is
        // never caught. Moving away at 30, both meeting times are negative. Moving away at the
        // same 20, the gap never closes. Closing at 20, the two meet after 0.25 s at x = 5, since
        // 10 - 20·0.25 = 20·0.25.
        bool ok = PredictiveSolver.CalculateInterceptionPoint(Vector3.zero, new Vector3(10f, 0f, 0f), new Vector3(vx, vy, 0f), speed, out Vector3 point);
        Assert.Equal(expected, ok);
        // When the result is false, point still holds the target's present position.
        Assert.True(Vector3.Distance(point, new Vector3(px, py, 0f)) < 0.001f);
    }

    [Fact]
    public void BallisticMissile_AreaDamageFallsOffWithDistance()
    {
        EngineHost.Reset();
        var prefab = EngineHost.Prefab("Missile", go => go.AddComponent<BallisticMissile>());
        PlayerHealth near = null, mid = null, far = null;
        EngineHost.Build(() =>
        {
            Box("Ground", new Vector3(0f, -0.5f, 0f), new Vector3(50f, 1f, 50f));
            near = Ship(new Vector3(1.5f, 0.5f, 0f), Vector3.one);
            mid = Ship(new Vector3(0f, 0.5f, 2.5f), Vector3.one);
            far = Ship(new Vector3(-5.5f, 0.5f, 0f), Vector3.one);
        });
        // Dropped straight down from (0, 5, 0) at 10 units a second under 9.81, the missile
        // strikes the ground at the origin.
        var missile = UnityEngine.Object.Instantiate(prefab.GetComponent<BallisticMissile>(), new Vector3(0f, 5f, 0f), Quaternion.identity);
        missile.Initialize(new Vector3(0f, -10f, 0f), 9.81f, null);
        Assert.True(RunUntil(() => missile == null, 1f));
        // 30 at the blast point, 9 at the 4 m edge, nothing beyond: Lerp(30, 9, d / 4).
        Assert.Equal(100f - 24.75f, near.CurrentHealth, 2);
        Assert.Equal(100f - 19.5f, mid.CurrentHealth, 2);
        Assert.Equal(100f, far.CurrentHealth);
        NoErrors();
    }
}
