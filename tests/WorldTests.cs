/*
 * Runs the world's moving parts on EngineHost and checks what they do: traffic cars that steer by
 * wheel torque toward waypoints and around walls and other cars, a follower that bakes a curved
 * route, meteors spawned off screen that then wander inside an area, a respawn material effect,
 * two follow cameras with a switch, and scenery that bobs, sways and spins. Each test resets
 * EngineHost, creates its objects inside EngineHost.Build, then steps frames with RunFrames,
 * RunSeconds or Tap before asserting. The car helpers share the two layer numbers, so a car's
 * whisker mask sees only walls and its flocking mask sees only cars. Steering is read from the
 * difference between left and right motor torque, and arrival from the moment the brakes come on.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Environment.VehicleMovements;
using UnityEngine;
using Xunit;

public class WorldTests
{
    /// <summary>
    /// Walls and cars sit on separate layers, and the masks below are built as 1 &lt;&lt; layer, so
    /// 1 &lt;&lt; 8 = 256 selects walls alone.
    /// </summary>
    private const int WallLayer = 8;
    private const int CarLayer = 9;

    // A traffic car as the scene has it: body collider on the car layer, a car's mass in a body that
    // does not fall, a wheel on each side, the AI parts wired together and an engine sound.
    private static GameObject Car(string name, Vector3 pos, float yaw, params Vector3[] waypoints)
    {
        var go = new GameObject(name);
        go.layer = CarLayer;
        go.transform.position = pos;
        // Yaw 0 faces +z and yaw 180 faces -z; the head-on scenes depend on this.
        go.transform.rotation = Quaternion.Euler(0f, yaw, 0f);
        go.AddComponent<BoxCollider>().size = new Vector3(2f, 1f, 4f);
        var body = go.AddComponent<Rigidbody>();
        body.useGravity = false;
        body.mass = 1000f;
        var move = go.AddComponent<VehicleMovement>();
        // One WheelCollider per side, 1 unit left and right of centre; the tests read their motor
        // and brake torques.
        move.leftWheels = new[] { Wheel(go, "WheelL", -1f) };
        move.rightWheels = new[] { Wheel(go, "WheelR", 1f) };
        var path = go.AddComponent<VehiclePathFollowing>();
        // Each waypoint becomes a new object at that position, kept in the order given.
        foreach (var w in waypoints) path.waypoints.Add(Point("WP", w));
        var whiskers = go.AddComponent<VehicleWhiskerAvoidance>();
        // Whiskers look only at the wall layer, and flocking looks only at the car layer.
        whiskers.obstacleMask = 1 << WallLayer;
        var flock = go.AddComponent<VehicleFlockingSeparation>();
        flock.vehicleMask = 1 << CarLayer;
        var ai = go.AddComponent<VehicleAIController>();
        // The controller is handed its three parts directly instead of finding them itself.
        ai.pathFollowing = path;
        ai.whiskerAvoidance = whiskers;
        ai.flockingSeparation = flock;
        go.AddComponent<VehicleEngineAudio>();
        return go;
    }

    private static WheelCollider Wheel(GameObject car, string name, float side)
    {
        // A child wheel offset along local x by side: -1 on the left, +1 on the right.
        var w = new GameObject(name);
        w.transform.SetParent(car.transform, false);
        w.transform.localPosition = new Vector3(side, 0f, 0f);
        return w.AddComponent<WheelCollider>();
    }

    private static Transform Point(string name, Vector3 pos)
    {
        // A bare transform at pos, used as a waypoint.
        var t = new GameObject(name).transform;
        t.position = pos;
        return t;
    }

    private static GameObject Wall(Vector3 pos, Vector3 size)
    {
        // A solid box on the wall layer, the layer the cars' whiskers and the curved follower's
        // obstacle mask look for.
        var go = new GameObject("Wall");
        go.layer = WallLayer;
        go.transform.position = pos;
        go.AddComponent<BoxCollider>().size = size;
        return go;
    }

    private static WheelCollider LeftWheel(GameObject car) => car.GetComponent<VehicleMovement>().leftWheels[0];
    private static WheelCollider RightWheel(GameObject car) => car.GetComponent<VehicleMovement>().rightWheels[0];

    // Skid steering: +1 when the left side pushes harder (turning right), -1 turning left.
    private static int SteerSide(GameObject car) => System.Math.Sign(LeftWheel(car).motorTorque - RightWheel(car).motorTorque);

    /// <summary>
    /// Distance in the ground plane, ignoring height.
    /// </summary>
    private static float FlatDistance(Vector3 p, Vector3 q) => new Vector3(p.x - q.x, 0f, p.z - q.z).magnitude;

    // Runs frames until the car's wheels brake, as they do once it reaches a waypoint.
    private static void DriveUntilBraking(WheelCollider wheel)
    {
        // At most 480 frames, 8 s at 60 per second; if no brake comes it returns quietly, and the
        // caller's distance check then fails.
        for (int i = 0; i < 60 * 8 && wheel.brakeTorque == 0f; i++) EngineHost.RunFrames(1);
    }

    [Fact]
    public void CarDrivesToWaypointPausesThereThenDrivesOnEnginePitchFollowsSpeed()
    {
        EngineHost.Reset();
        // A lies √(10² + 14²) ≈ 17.2 from the start, and B lies √(16² + 10²) ≈ 18.9 from A.
        var a = new Vector3(10f, 0f, 14f);
        var b = new Vector3(-6f, 0f, 24f);
        GameObject car = null;
        EngineHost.Build(() => car = Car("Car", Vector3.zero, 0f, a, b));
        var rb = car.GetComponent<Rigidbody>();
        var engine = car.GetComponent<AudioSource>();
        WheelCollider left = LeftWheel(car), right = RightWheel(car);

        EngineHost.RunFrames(10);
        // A is ahead on the right: the left side drives forward, the right side back.
        Assert.True(left.motorTorque > 0f && right.motorTorque < 0f, $"{left.motorTorque} / {right.motorTorque}");
        Assert.Equal(0f, left.brakeTorque);

        // The wheels take it to A, 17 m off, where it brakes.
        DriveUntilBraking(left);
        Assert.True(FlatDistance(car.transform.position, a) <= 3.5f, $"{car.transform.position.x}, {car.transform.position.z}");
        // The pitch on arrival is kept to compare with the idle pitch during the wait.
        float drivingPitch = engine.pitch;

        // It waits there its waitTimeAtWaypoint (2 s): motors off, brakes on, standing still, the engine idling.
        EngineHost.RunSeconds(1.5f);
        Assert.True(left.motorTorque == 0f && right.motorTorque == 0f && left.brakeTorque > 0f && right.brakeTorque > 0f);
        Assert.True(rb.linearVelocity.magnitude < 0.05f, rb.linearVelocity.magnitude.ToString());
        Assert.True(engine.pitch < drivingPitch - 0.2f, $"pitch {engine.pitch} vs driving {drivingPitch}");
        Vector3 stop = car.transform.position;
        // At 1.9 s into the wait the brakes still hold and the position has not changed at all.
        EngineHost.RunSeconds(0.4f);
        Assert.True(left.brakeTorque > 0f);
        Assert.Equal(stop, car.transform.position);

        // Then it drives on to B, 19 m off on its left.
        EngineHost.RunSeconds(0.2f);
        Assert.True(right.motorTorque > 0f && left.motorTorque < 0f, $"{left.motorTorque} / {right.motorTorque}");
        DriveUntilBraking(left);
        Assert.True(FlatDistance(car.transform.position, b) <= 3.5f, $"{car.transform.position.x}, {car.transform.position.z}");
    }

    [Fact]
    public void CarDrivesRoundAWallAheadNotIntoIt()
    {
        EngineHost.Reset();
        var end = new Vector3(0f, 0f, 40f);
        GameObject car = null, wall = null;
        EngineHost.Build(() =>
        {
            car = Car("Car", Vector3.zero, 0f, end);
            // The wall spans x -2 to 2 and z 9 to 11, straight across the line to the end point.
            wall = Wall(new Vector3(0f, 0f, 10f), new Vector3(4f, 2f, 2f));
        });
        var body = car.GetComponent<BoxCollider>();
        WheelCollider left = LeftWheel(car);
        // Past its first frames (a light brake until the inputs come in), it drives until it brakes at the end.
        for (int i = 0; i < 60 * 10 && (i < 10 || left.brakeTorque == 0f); i++)
        {
            EngineHost.RunFrames(1);
            // On each frame the car's box must not overlap the wall's box.
            Assert.False(body.bounds.Intersects(wall.GetComponent<BoxCollider>().bounds), $"drove into the wall at {car.transform.position.x}, {car.transform.position.z}");
        }
        Assert.True(FlatDistance(car.transform.position, end) <= 3.5f, $"{car.transform.position.x}, {car.transform.position.z}");
    }

    /// <summary>
    /// Each scene puts one thing in front of a car heading for z 40 and checks the steering after
    /// 20 frames: away from a wall off to one side, to the right when a wall or car is straight
    /// ahead, and to the left when the car starts east of its area's centre at x -40.
    /// </summary>
    [Theory]
    [InlineData("wall ahead-left", 1)]
    [InlineData("wall ahead-right", -1)]
    [InlineData("wall dead ahead", 1)]
    [InlineData("car head-on", 1)]
    [InlineData("outside area to the east", -1)]
    public void CarSteersAroundWallsAndCarsAndBackIntoItsArea(string scene, int expectedSide)
    {
        EngineHost.Reset();
        GameObject car = null;
        EngineHost.Build(() =>
        {
            car = Car("Car", Vector3.zero, 0f, new Vector3(0f, 0f, 40f));
            switch (scene)
            {
                case "wall ahead-left": Wall(new Vector3(-2f, 0f, 2.5f), Vector3.one); break;
                case "wall ahead-right": Wall(new Vector3(2f, 0f, 2.5f), Vector3.one); break;
                case "wall dead ahead": Wall(new Vector3(0f, 0f, 6f), new Vector3(2f, 2f, 2f)); break;
                // An oncoming car at z 6 facing back toward the first one, with no waypoints of
                // its own.
                case "car head-on": Car("Oncoming", new Vector3(0f, 0f, 6f), 180f); break;
                default:
                    // Only the area case builds a VehicleAreaBounds, centred 40 west of the car.
                    var area = new GameObject("Area").AddComponent<VehicleAreaBounds>();
                    area.centerPosition = new Vector3(-40f, 0f, 0f);
                    car.GetComponent<VehicleAIController>().areaBounds = area;
                    break;
            }
        });
        EngineHost.RunFrames(20);
        Assert.Equal(expectedSide, SteerSide(car));
    }

    /// <summary>
    /// Three groups far apart along x: two cars 5 apart facing each other, two cars 4 apart driving
    /// the same way, and a car with another 4 ahead and an oncoming one at 7.
    /// </summary>
    [Fact]
    public void HeadOnOnlyTheLowerIdCarYieldsAndAFollowerKeepsItsGap()
    {
        EngineHost.Reset();
        GameObject first = null, second = null, behind = null, ahead = null, queue = null;
        EngineHost.Build(() =>
        {
            first = Car("First", Vector3.zero, 0f);
            second = Car("Second", new Vector3(0f, 0f, 5f), 180f);
            behind = Car("Behind", new Vector3(30f, 0f, 0f), 0f);
            ahead = Car("Ahead", new Vector3(30f, 0f, 4f), 0f);
            queue = Car("Queue", new Vector3(60f, 0f, 0f), 0f);
            Car("Leader", new Vector3(60f, 0f, 4f), 0f);
            Car("Oncoming", new Vector3(60f, 0f, 7f), 180f);
        });
        // Calls the flocking check directly, without running any frames.
        VehicleInteractionResult Eval(GameObject c) => c.GetComponent<VehicleFlockingSeparation>().EvaluateVehicleInteractions();

        var r1 = Eval(first);
        var r2 = Eval(second);
        // Both cars see a head-on meeting, but only First yields, slowed to 5/8 across the 5-unit
        // gap, while Second keeps full speed.
        Assert.True(r1.isHeadOn && r2.isHeadOn);
        Assert.True(r1.isYielding);
        Assert.Equal(5f / 8f, r1.speedFactor, 3);
        Assert.False(r2.isYielding);
        Assert.Equal(1f, r2.speedFactor);
        // Each swerves to its own right, so they pass each other.
        Assert.True(r1.evasionForce.x > 0f && r2.evasionForce.x < 0f);

        // The car 4 behind slows to 0.15 without a head-on meeting; the car ahead is left alone,
        // with no evasion.
        var rb = Eval(behind);
        var ra = Eval(ahead);
        Assert.True(rb.isYielding && !rb.isHeadOn);
        Assert.Equal(0.15f, rb.speedFactor, 3);
        Assert.Equal(1f, ra.speedFactor);
        Assert.Equal(Vector3.zero, ra.evasionForce);

        // A farther oncoming car keeps the tighter limit set by the close car ahead.
        var rq = Eval(queue);
        Assert.True(rq.isHeadOn && rq.isYielding);
        Assert.Equal(0.15f, rq.speedFactor, 3);
    }

    [Theory]
    [InlineData(WaypointSelectionMode.Sequential, true, "12012")]
    [InlineData(WaypointSelectionMode.Sequential, false, "12222")]
    [InlineData(WaypointSelectionMode.PingPong, true, "12101")]
    [InlineData(WaypointSelectionMode.Random, true, null)]
    public void NextWaypointFollowsTheSelectionMode(WaypointSelectionMode mode, bool loop, string expected)
    {
        EngineHost.Reset();
        // Three spots east, south and west of the car; each pick is turned back into a spot index
        // from the direction the follower reports.
        var spots = new[] { new Vector3(30f, 0f, 0f), new Vector3(0f, 0f, -30f), new Vector3(-30f, 0f, 0f) };
        VehiclePathFollowing path = null;
        EngineHost.Build(() =>
        {
            path = Car("Car", Vector3.zero, 0f, spots).GetComponent<VehiclePathFollowing>();
            path.waypoints.Insert(1, null);   // a slot left empty in the inspector is dropped
            path.selectionMode = mode;
            path.loopCircuit = loop;
        });
        // One frame starts the follower; the expected strings show its target is then spot 0,
        // since each mode's first pick moves on from it.
        EngineHost.RunFrames(1);

        var picks = new List<int>();
        for (int i = 0; i < (expected == null ? 12 : expected.Length); i++)
        {
            path.ForceSelectNewWaypoint();
            Vector3 d = path.GetTargetDirection();
            // The car stands at the origin, so a direction within about 8° of a spot's own
            // direction names that spot, and no match gives -1.
            picks.Add(System.Array.FindIndex(spots, s => Vector3.Dot(s.normalized, d) > 0.99f));
        }
        // Sequential with loop wraps from 2 back to 0, without loop it stays on the last spot, and
        // ping-pong turns back at each end.
        if (expected != null)
        {
            Assert.Equal(expected, string.Concat(picks));
            return;
        }
        // For Random, over 12 picks each is a real spot, all three turn up, no spot comes twice in
        // a row, and the first pick leaves spot 0.
        Assert.DoesNotContain(-1, picks);
        Assert.Equal(3, picks.Distinct().Count());
        for (int i = 1; i < picks.Count; i++) Assert.NotEqual(picks[i - 1], picks[i]);
        Assert.NotEqual(0, picks[0]);
    }

    [Fact]
    public void CurvedFollowerBakesADetourAroundAWallAndDrivesIt()
    {
        EngineHost.Reset();
        var end = new Vector3(20f, 0f, 20f);
        Transform car = null;
        EngineHost.Build(() =>
        {
            // A 2-unit cube at z 10 sits on the straight leg from A to B.
            Wall(new Vector3(0f, 0f, 10f), new Vector3(2f, 2f, 2f));
            var follower = new GameObject("CurvedCar").AddComponent<PrecalculatedCurvedPathFollower>();
            car = follower.transform;
            follower.loop = false;
            follower.obstacleLayer = 1 << WallLayer;
            follower.waypoints.Add(Point("A", Vector3.zero));
            follower.waypoints.Add(Point("B", new Vector3(0f, 0f, 20f)));
            follower.waypoints.Add(Point("C", end));
        });

        // The car's x on the first frame it reaches z 10; NaN until then.
        float xAtWall = float.NaN;
        for (int i = 0; i < 60 * 8; i++)
        {
            EngineHost.RunFrames(1);
            Vector3 p = car.position;
            // Coming within 1.5 of the wall's centre in both x and z counts as driving into it.
            Assert.False(Mathf.Abs(p.x) < 1.5f && Mathf.Abs(p.z - 10f) < 1.5f, $"drove into the wall at {p}");
            if (float.IsNaN(xAtWall) && p.z >= 10f) xAtWall = p.x;
        }
        // Went round on the right (the side that was free), then on to the end of the route and stopped there.
        Assert.InRange(xAtWall, 1.5f, 5f);
        Assert.True(Vector3.Distance(car.position, end) <= 2f, car.position.ToString());
    }

    [Fact]
    public void MeteorsAppearJustOffScreenSmallerFasterHeadInAndStayNearTheArea()
    {
        EngineHost.Reset();
        AreaBounds area = null;
        EngineHost.Build(() =>
        {
            var cam = new GameObject("Main Camera");
            cam.tag = "MainCamera";
            // A default camera at the origin looking along +z; the test's maths uses a 60°
            // vertical field and a 16:9 view.
            cam.AddComponent<Camera>();
            area = new GameObject("Area").AddComponent<AreaBounds>();
            // The area is centred at depth 10 and measures 20 by 12 by 16.
            area.transform.position = new Vector3(0f, 0f, 10f);
            area.boundsSize = new Vector3(20f, 12f, 16f);
            var spawner = new GameObject("Spawner").AddComponent<MeteorSpawnerWander>();
            spawner.meteorPrefab = EngineHost.Prefab("Meteor", g => g.AddComponent<MeteorWanderingInArea>());
            spawner.meteorCount = 12;
        });
        EngineHost.RunFrames(1);

        var meteors = Object.FindObjectsByType<MeteorWanderingInArea>(FindObjectsInactive.Exclude);
        Assert.Equal(12, meteors.Length);
        // Half the view's height and width at depth 10 are 10·tan 30° ≈ 5.77 and 5.77·16/9 ≈
        // 10.26; vx and vy map x and y onto 0..1 across the screen.
        float halfH = 10f * Mathf.Tan(30f * Mathf.Deg2Rad), halfW = halfH * 16f / 9f;
        foreach (var m in meteors)
        {
            Vector3 p = m.transform.position;
            float vx = (p.x / halfW + 1f) / 2f, vy = (p.y / halfH + 1f) / 2f;
            // Each meteor starts at the area's depth, between 0.05 and 0.25 of a screen beyond an
            // edge, and faces the area's centre to within about 14°.
            Assert.InRange(p.z, 9.8f, 10.2f);
            Assert.True(vx < -0.05f || vx > 1.05f || vy < -0.05f || vy > 1.05f, $"on screen at {vx},{vy}");
            Assert.True(vx > -0.25f && vx < 1.25f && vy > -0.25f && vy < 1.25f, $"far off screen at {vx},{vy}");
            Assert.True(Vector3.Dot(m.transform.forward, (new Vector3(0f, 0f, 10f) - p).normalized) > 0.97f);
        }
        // The smallest meteor is 0.1 to 0.7 in scale and moves at 1.5 to 5, and each larger one is
        // strictly slower.
        var byScale = meteors.OrderBy(m => m.transform.localScale.x).ToArray();
        Assert.InRange(byScale[0].transform.localScale.x, 0.1f, 0.7f);
        Assert.InRange(byScale[0].speed, 1.5f, 5f);
        for (int i = 1; i < byScale.Length; i++) Assert.True(byScale[i].speed < byScale[i - 1].speed);

        Vector3 min = area.GetMinBounds(), max = area.GetMaxBounds();
        var cameIn = new HashSet<MeteorWanderingInArea>();
        // Over 20 s each meteor must enter the bounds, and once inside it must never stray more
        // than 2 from the box.
        for (int f = 0; f < 60 * 20; f++)
        {
            EngineHost.RunFrames(1);
            foreach (var m in meteors)
            {
                Vector3 p = m.transform.position;
                if (p.x > min.x && p.y > min.y && p.z > min.z && p.x < max.x && p.y < max.y && p.z < max.z) cameIn.Add(m);
                else if (cameIn.Contains(m))
                    Assert.True(Vector3.Distance(p, new Bounds(area.transform.position, area.boundsSize).ClosestPoint(p)) < 2f, $"wandered off to {p}");
            }
        }
        Assert.Equal(12, cameIn.Count);
    }

    [Fact]
    public void MeteorPastAnyFaceOfTheAreaTurnsBackIn()
    {
        EngineHost.Reset();
        var outward = new[] { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back };
        var meteors = new List<MeteorWanderingInArea>();
        EngineHost.Build(() =>
        {
            var area = new GameObject("Area").AddComponent<AreaBounds>();
            area.transform.position = new Vector3(5f, 5f, 5f);
            area.boundsSize = new Vector3(10f, 10f, 10f);
            foreach (var d in outward)
            {
                var m = new GameObject("Meteor").AddComponent<MeteorWanderingInArea>();
                // Each meteor starts 6 from the centre along one axis, 1 past that face of the
                // 10-wide box, facing straight out.
                m.transform.position = new Vector3(5f, 5f, 5f) + d * 6f;
                m.transform.forward = d;
                meteors.Add(m);
            }
        });
        var wasInside = new bool[6];
        for (int f = 0; f < 60 * 3; f++)
        {
            EngineHost.RunFrames(1);
            for (int i = 0; i < 6; i++)
            {
                Vector3 p = meteors[i].transform.position - new Vector3(5f, 5f, 5f);
                // Getting 8 out, 3 past the face, fails the test; each meteor must also be inside
                // the box on some frame within the 3 s.
                Assert.True(Vector3.Dot(p, outward[i]) < 8f, $"meteor {i} kept going out: {p}");
                if (Mathf.Abs(p.x) < 5f && Mathf.Abs(p.y) < 5f && Mathf.Abs(p.z) < 5f) wasInside[i] = true;
            }
        }
        Assert.All(wasInside, Assert.True);
    }

    [Fact]
    public void RespawnMaterialProgressRunsZeroToOneThenOriginalMaterialReturns()
    {
        EngineHost.Reset();
        // Two materials made with EngineHost.Shader: the hull's own, and the respawn template with
        // a _Progress value.
        var original = new Material(EngineHost.Shader("Ship/Lit", "_Color")) { name = "Hull" };
        var respawn = new Material(EngineHost.Shader("Ship/Respawn", "_Progress")) { name = "Respawn" };
        Renderer managed = null, effected = null;
        ShipRespawnEffect effect = null;
        EngineHost.Build(() =>
        {
            var ship = new GameObject("Ship");
            var hull = new GameObject("Hull");
            hull.transform.SetParent(ship.transform, false);
            managed = hull.AddComponent<MeshRenderer>();
            managed.sharedMaterial = original;
            // The manager works on the renderer below its ship, and its debug key lets R restart
            // the effect.
            var manager = ship.AddComponent<ShipRespawnManager>();
            EngineHost.Set(manager, "respawnMaterial", respawn);
            EngineHost.Set(manager, "enableDebugKey", true);

            // A second ship carries a ShipRespawnEffect with a 0.5 s run.
            var other = new GameObject("Ship2");
            effected = other.AddComponent<MeshRenderer>();
            effected.sharedMaterial = original;
            effect = other.AddComponent<ShipRespawnEffect>();
            EngineHost.Set(effect, "respawnMaterial", respawn);
            EngineHost.Set(effect, "duration", 0.5f);
        });

        // The manager plays on its own at start; the R key restarts it with a fresh copy.
        EngineHost.RunSeconds(0.75f);
        Material firstCopy = managed.sharedMaterial;
        // The renderer gets a copy that is neither the hull material nor the template, with
        // progress near one half after 0.75 s.
        Assert.NotSame(original, firstCopy);
        Assert.NotSame(respawn, firstCopy);
        Assert.InRange(firstCopy.GetFloat("_Progress"), 0.45f, 0.55f);
        EngineHost.Tap("r");
        EngineHost.RunFrames(1);
        Material copy = managed.sharedMaterial;
        // R destroys the old copy, which Unity's == then reports as null, and starts a new one
        // from 0, while the template's own _Progress stays 0.
        Assert.True(firstCopy == null);
        Assert.InRange(copy.GetFloat("_Progress"), 0f, 0.05f);
        Assert.Equal(0f, respawn.GetFloat("_Progress"));

        // The effect runs on request, rising steadily to 1, then hands the ship its own material back.
        effect.TriggerRespawn();
        var trace = new List<float>();
        // Progress is recorded each frame while the effect's material is on; 0.5 s at 60 frames
        // per second gives about 30 entries, rising strictly and ending at exactly 1.
        for (int i = 0; i < 60 && effected.sharedMaterial != original; i++)
        {
            EngineHost.RunFrames(1);
            if (effected.sharedMaterial != original) trace.Add(effected.sharedMaterial.GetFloat("_Progress"));
        }
        Assert.Same(original, effected.sharedMaterial);
        Assert.InRange(trace.Count, 28, 32);
        Assert.True(trace[0] < 0.1f);
        Assert.Equal(1f, trace[trace.Count - 1]);
        for (int i = 1; i < trace.Count; i++) Assert.True(trace[i] > trace[i - 1]);

        // A second later the manager's run is over too: the hull material is back and the copy is
        // destroyed.
        EngineHost.RunSeconds(1f);
        Assert.Same(original, managed.sharedMaterial);
        Assert.True(copy == null);
    }

    [Fact]
    public void CamerasFollowAtAnOffsetAlongXAndCSwapsFirstAndThirdPerson()
    {
        EngineHost.Reset();
        Transform ship = null, fps = null, tps = null;
        EngineHost.Build(() =>
        {
            ship = new GameObject("Ship").transform;
            fps = new GameObject("FPS Camera").transform;
            var follow = fps.gameObject.AddComponent<FirstPersonCameraFollow>();
            // The first-person camera follows the ship at offset (0, 1, 2); the third-person one
            // starts at (3, 5, -10).
            EngineHost.Set(follow, "target", ship);
            EngineHost.Set(follow, "offset", new Vector3(0f, 1f, 2f));
            EngineHost.Set(follow, "smoothTime", 0.05f);
            tps = new GameObject("TPS Camera").transform;
            tps.position = new Vector3(3f, 5f, -10f);
            EngineHost.Set(tps.gameObject.AddComponent<AxisFollower>(), "target", ship);
            var switcher = new GameObject("Switcher").AddComponent<CameraSwitcher>();
            switcher.fpsCamera = fps.gameObject;
            switcher.tpsCamera = tps.gameObject;
        });

        // The switcher starts in third person.
        EngineHost.RunFrames(1);
        Assert.False(fps.gameObject.activeSelf);
        Assert.True(tps.gameObject.activeSelf);

        EngineHost.Tap("c");
        Assert.True(fps.gameObject.activeSelf);
        Assert.False(tps.gameObject.activeSelf);
        // With the ship at x 10 and turned 90° about y, the offset in the ship's frame becomes (2,
        // 1, 0), so the camera settles at (12, 1, 0) with the ship's facing and up.
        ship.position = new Vector3(10f, 0f, 0f);
        ship.rotation = Quaternion.Euler(0f, 90f, 0f);
        EngineHost.RunSeconds(1f);
        Assert.True(Vector3.Distance(fps.position, new Vector3(12f, 1f, 0f)) < 0.05f, fps.position.ToString());
        Assert.True(Vector3.Dot(fps.forward, ship.forward) > 0.9999f && Vector3.Dot(fps.up, ship.up) > 0.9999f);

        EngineHost.Tap("c");
        Assert.False(fps.gameObject.activeSelf);
        Assert.True(tps.gameObject.activeSelf);
        // Back in third person, the camera's x follows the ship and keeps its gap of 3, reaching
        // 13, while y 5 and z -10 stay put.
        EngineHost.RunSeconds(1f);
        Assert.Equal(13f, tps.position.x, 1);
        Assert.Equal(5f, tps.position.y);
        Assert.Equal(-10f, tps.position.z);
    }

    [Fact]
    public void SceneryBobsSpinsPulsesSwaysAndMovesOnSinePaths()
    {
        EngineHost.Reset();
        Transform station = null, core = null, ring = null, star = null, dummy = null;
        RectTransform panel = null;
        Renderer lightRenderer = null;
        EngineHost.Build(() =>
        {
            var hover = new GameObject("Station").AddComponent<ShipHover>();
            station = hover.transform;
            station.position = new Vector3(1f, 2f, 3f);
            // A light child under the station with an emission material; its emission red is read
            // each frame.
            var light = new GameObject("spacestation.023_low");
            light.transform.SetParent(station, false);
            lightRenderer = light.AddComponent<MeshRenderer>();
            lightRenderer.sharedMaterial = new Material(EngineHost.Shader("Lit", "_EmissionColor"));

            var hole = new GameObject("BlackHole").AddComponent<BlackHoleFX>();
            // Core and ring are handed to BlackHoleFX and parented under it.
            hole.centroBlackHole = core = new GameObject("Core").transform;
            hole.anillo = ring = new GameObject("Ring").transform;
            core.SetParent(hole.transform, false);
            ring.SetParent(hole.transform, false);

            star = new GameObject("Star").AddComponent<StarRotator>().transform;
            star.GetComponent<StarRotator>().rotationSpeed = 10f;
            panel = (RectTransform)EngineHost.UIObject("Panel").transform;
            panel.gameObject.AddComponent<PanelRotator>();
            dummy = new GameObject("Dummy").AddComponent<TargetDummyMover>().transform;
            // The dummy's start point; its motion is measured as offsets from here.
            dummy.position = new Vector3(0f, 0f, 20f);
        });

        // Running lows and highs over 7 s of frames.
        float yMin = 99f, yMax = -99f, swayMin = 99f, swayMax = -99f, glowMin = 99f, glowMax = -99f;
        Vector3 dMin = Vector3.one * 99f, dMax = -Vector3.one * 99f;
        for (int i = 0; i < 60 * 7; i++)
        {
            EngineHost.RunFrames(1);
            yMin = Mathf.Min(yMin, station.position.y);
            yMax = Mathf.Max(yMax, station.position.y);
            // Bobbing moves y only, so x and z hold exactly.
            Assert.Equal(1f, station.position.x);
            Assert.Equal(3f, station.position.z);
            // DeltaAngle turns the panel's 0..360 yaw into -180..180, so a sway to one side reads
            // as negative.
            float sway = Mathf.DeltaAngle(0f, panel.localEulerAngles.y);
            swayMin = Mathf.Min(swayMin, sway);
            swayMax = Mathf.Max(swayMax, sway);
            float glow = lightRenderer.sharedMaterial.GetColor("_EmissionColor").r;
            glowMin = Mathf.Min(glowMin, glow);
            glowMax = Mathf.Max(glowMax, glow);
            Vector3 d = dummy.position - new Vector3(0f, 0f, 20f);
            dMin = new Vector3(Mathf.Min(dMin.x, d.x), Mathf.Min(dMin.y, d.y), Mathf.Min(dMin.z, d.z));
            dMax = new Vector3(Mathf.Max(dMax.x, d.x), Mathf.Max(dMax.y, d.y), Mathf.Max(dMax.z, d.z));
        }
        // Bob ±0.5 around y 2, panel sway ±5 degrees, glow between 1 and 2, dummy ±(8, 3, 6).
        Assert.True(yMin >= 1.5f - 1e-4f && yMin < 1.52f && yMax <= 2.5f + 1e-4f && yMax > 2.48f, $"{yMin}..{yMax}");
        Assert.True(swayMin >= -5.01f && swayMin < -4.9f && swayMax <= 5.01f && swayMax > 4.9f, $"{swayMin}..{swayMax}");
        Assert.True(glowMin >= 0.999f && glowMin < 1.05f && glowMax <= 2.001f && glowMax > 1.95f, $"{glowMin}..{glowMax}");
        Assert.True(lightRenderer.sharedMaterial.IsKeywordEnabled("_EMISSION"));
        Assert.True(Vector3.Distance(dMin, new Vector3(-8f, -3f, -6f)) < 0.2f && Vector3.Distance(dMax, new Vector3(8f, 3f, 6f)) < 0.2f, $"{dMin} {dMax}");

        // Seven seconds of spin: station 5 deg/s and star 10 deg/s about Y, core and ring 30 deg/s opposite ways about Z.
        Assert.Equal(35f, station.rotation.eulerAngles.y, 1);
        Assert.Equal(70f, star.rotation.eulerAngles.y, 1);
        // The core turns at 30°/s one way, so -210° reads as 150, and the ring turns the other way
        // to 210.
        Assert.Equal(150f, core.localEulerAngles.z, 1);
        Assert.Equal(210f, ring.localEulerAngles.z, 1);
    }
}
