/*
 * Plays the built game with no engine window: Play.Start clears the engine, points PlayerPrefs at
 * a fresh temporary file and builds the Main scene, then each test sets Input state and steps
 * Play.Run in 1/60 s frames. Results are read from the static instances the scene sets up (World,
 * GameManager, GameUI, Bicycle, TrafficSimulation and others), from UI text and renderer
 * materials, and from achievement lines that Play.Log captures from Console output. Objects are
 * found by casting rays or boxes straight down and checking tags or components on what they hit.
 * Because every test rebuilds that shared static state, the tests cannot run in parallel, which
 * the assembly attribute in Play turns off.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The jobs of the game, played through the example's scene as the game joins its parts.
/// </summary>
public class SceneTests
{
    /// <summary>
    /// Casts from 100 units above the point straight down and reports whether anything hit there is
    /// tagged "road".
    /// </summary>
    static bool OverRoad(Vector3 p)
    {
        return Physics.RaycastAll(p + Vector3.up * 100, Vector3.down).Any(h => h.collider.CompareTag("road"));
    }

    [Fact]
    public void CityAndTrafficAreBuiltTheSameOnEveryRun()
    {
        Play.Start();
        var world = World.instance;
        // Expects 104 road segments, written as 50 + 54.
        Assert.Equal(5 * 10 + 6 * 9, world.Roads.Count);
        // 250 moving and 300 parked make 550 vehicles; the type counts below also add to 550 (250
        // + 30 + 20 + 250), so no vehicle has a type outside these four.
        Assert.Equal(250, world.Vehicles.Count(v => !v.Parked));
        Assert.Equal(300, world.Vehicles.Count(v => v.Parked));
        Assert.Equal(new[] { 250, 30, 20, 250 }, new[] { VehicleType.Car, VehicleType.DeliveryTruck, VehicleType.Bus, VehicleType.Hatchback }.Select(t => world.Vehicles.Count(v => v.VehicleType == t)));
        // More than 400 distinct desired speeds among 550 vehicles means speeds differ from
        // vehicle to vehicle, not merely from type to type.
        Assert.True(world.Vehicles.Select(v => v.MyModel.DesiredSpeed).Distinct().Count() > 400);

        var roads = Play.All<RoadObject>();
        // Play.All sweeps a wide box down over the city, so equal counts mean the scene has as
        // many road objects with colliders as the model has roads.
        Assert.Equal(world.Roads.Count, roads.Count);
        Assert.All(roads, r => Assert.NotEmpty(r.transform.GetChild(0).GetComponent<MeshFilter>().mesh.vertices));
        // Layer 11 is also the layer the shortcut test expects of its minimap copy.
        Assert.All(roads, r => Assert.Equal(11, r.transform.GetChild(1).gameObject.layer));

        float side = Sidewalk.SidewalkWidth / 2;
        foreach (var road in world.Roads)
            foreach (var s in new[] { -1f, 1f })
            {
                // The lateral argument is ±(1 + side / h), where h is half the total width of the
                // road's lanes; for example, with h = 6 and side = 1.5 it is ±1.25. A sidewalk
                // must lie under that point on both sides, at the middle of each road.
                var p = RoadObject.GetRoadPos(road, 0.5f, s * (1 + side / (road.Lanes.Count * Road.LaneWidth / 2)));
                Assert.Contains(Physics.RaycastAll(p + Vector3.up * 10, Vector3.down), h => h.collider.CompareTag("sidewalk"));
            }

        var posts = Play.All<TrafficLightObject>();
        Assert.Equal(world.Intersections.Count, posts.Count);
        // The box cast under each post must hit no sidewalk collider.
        Assert.All(posts, p => Assert.DoesNotContain(Physics.BoxCastAll(p.transform.position + Vector3.up * 100, Vector3.one, Vector3.down), h => h.collider.CompareTag("sidewalk")));

        var buildings = Play.All<Building>();
        Assert.True(buildings.Count > 500);
        // Half extents of 0.49 times the building's scale stay just inside its footprint, so a
        // building whose edge touches a road or sidewalk still passes, while any overlap fails.
        Assert.All(buildings, b => Assert.DoesNotContain(Physics.BoxCastAll(b.transform.position + Vector3.up * 200, b.transform.localScale * 0.49f, Vector3.down),
            h => h.collider.CompareTag("road") || h.collider.CompareTag("sidewalk")));

        // Another run, from another random state, builds the same city.
        var layout = buildings.Select(b => b.transform.position).Concat(Play.All<Prop>().Select(p => p.transform.position)).ToList();
        // Unlike Play.Start, this keeps the same save file and scene loader and rebuilds the scene
        // directly.
        Engine.Clear();
        Random.InitState(42);
        SceneBuilder.Build("Main");
        Assert.Equal(layout, Play.All<Building>().Select(b => b.transform.position).Concat(Play.All<Prop>().Select(p => p.transform.position)));
    }

    [Fact]
    public void IntroShowsTitleThenSubtitleThenHud()
    {
        Play.Start();
        var ui = GameUI.instance;
        // The intro is checked at 1 s, 3.5 s and 7.5 s of total play: title alone first, then the
        // subtitle, then the HUD.
        Play.Run(1);
        Assert.True(ui.Title.gameObject.activeInHierarchy);
        Assert.False(ui.Subtitle.gameObject.activeInHierarchy);
        Assert.False(ui.UIParent.gameObject.activeInHierarchy);
        Play.Run(2.5f);
        Assert.True(ui.Subtitle.gameObject.activeInHierarchy);
        Play.Run(4);
        Assert.True(ui.IntroOver);
        Assert.False(ui.Title.gameObject.activeInHierarchy);
        Assert.True(ui.UIParent.gameObject.activeInHierarchy);
        // With no best time stored, the first race's description shows "-".
        Assert.StartsWith("Race: first race\n<size=60>Best time: -\nStand in circle to start!", ui.MissionDescriptionText.text);
        // Child 0 holds a second Text that must carry exactly the same string.
        Assert.Equal(ui.MissionDescriptionText.text, ui.MissionDescriptionText.transform.GetChild(0).GetComponent<UnityEngine.UI.Text>().text);
    }

    [Fact]
    public void TrafficMovesStopsForRedAndFollowsTheLights()
    {
        Play.Start();
        var sim = TrafficSimulation.instance;
        var world = World.instance;
        var post = Play.All<TrafficLightObject>()[0];
        var light = post.Intersection.TrafficLight;
        var seen = new System.Collections.Generic.HashSet<int>();
        bool waitedAtRed = false, blinked = false, braked = false;
        var before = world.Vehicles.Select(v => v.Position).ToList();
        // 120 steps of 0.25 s cover 30 s of traffic.
        for (int i = 0; i < 30 * 4; i++)
        {
            Play.Run(0.25f);
            seen.Add(light.CurPatternIndex);
            bool inGreen = light.CurPatternIndex == 0, crossGreen = light.CurPatternIndex == 2;
            // Pattern 0 lights the post's own green, pattern 2 lights the crossing green, and the
            // own red is off only in patterns 0 and 1.
            Assert.Same(inGreen ? sim.ActiveGreen : sim.InactiveGreen, post.InLight.GreenRend.material);
            Assert.Same(crossGreen ? sim.ActiveGreen : sim.InactiveGreen, post.CrossInLight.GreenRend.material);
            Assert.Same(inGreen || light.CurPatternIndex == 1 ? sim.InactiveRed : sim.ActiveRed, post.InLight.RedRend.material);
            // Counts as waiting at a red light: a vehicle not changing lanes, almost still, not
            // flagged Stopped, between 0.5 units past and 3 units before its lane's end, whose
            // first active connection is AlwaysStop.
            waitedAtRed |= world.Vehicles.Any(v => !v.Trajectory.isChangingLanes && v.Velocity < 0.1f && !v.Stopped && v.Trajectory.DistanceToLaneEnd() > -0.5f && v.Trajectory.DistanceToLaneEnd() < 3
                && v.Trajectory.Current.Lane.ActiveConnections.Count > 0 && v.Trajectory.Current.Lane.ActiveConnections[0].CurrentState == LaneConnection.ConnectionState.AlwaysStop);
            foreach (var vo in sim.VehicleObjects)
            {
                var v = vo.MatchingVehicle;
                blinked |= v.ActiveIndicator != Vehicle.Indicator.None && (vo.LeftIndicators[0].material == sim.ActiveIndicatorMaterial || vo.RightIndicators[0].material == sim.ActiveIndicatorMaterial);
                braked |= vo.BrakeLights[0].material == sim.ActiveBrakeMaterial;
                Assert.Same(v.Parked ? sim.InactiveLightMaterial : sim.ActiveLightMaterial, vo.NormalLights[0].material);
                // Every vehicle must stay within x -100..1300 and z -100..1000 for the whole run.
                Assert.True(v.Position.x > -100 && v.Position.x < 1300 && v.Position.z > -100 && v.Position.z < 1000);
            }
        }
        // All four patterns, 0 to 3, must appear within the 30 s.
        Assert.Equal(4, seen.Count);
        Assert.True(waitedAtRed && blinked && braked);
        // Start positions are looked up by index, so World.Vehicles must keep its order; more than
        // 200 of the 250 moving vehicles must travel over 50 units.
        Assert.True(world.Vehicles.Count(v => !v.Parked && Vector3.Distance(v.Position, before[world.Vehicles.IndexOf(v)]) > 50) > 200);
        Assert.True(world.Vehicles.Count(v => Vector3.Distance(v.Position, Bicycle.instance.transform.position) < 460) > 500);
        var fast = sim.VehicleObjects.OrderByDescending(v => v.MatchingVehicle.Velocity).First();
        // The stub AudioSource keeps volume as a plain float, so the fastest vehicle's engine
        // volume can be read back above 5.
        Assert.True(fast.GetComponent<AudioSource>().volume > 5);

        var patterns = world.TrafficLights.Select(t => t.CurPatternIndex).ToList();
        // Space advances every light by one pattern, wrapping 3 to 0; for example [0, 3, 1]
        // becomes [1, 0, 2] after one frame.
        Input.SetKey(KeyCode.Space, true);
        Play.Run(1f / 60f);
        Assert.Equal(patterns.Select(p => (p + 1) % 4), world.TrafficLights.Select(t => t.CurPatternIndex));
    }

    [Fact]
    public void RiderPedalsBrakesSkidsAndSteers()
    {
        Play.Start();
        // 7.1 s of play pass before the rider is placed and controlled.
        Play.Run(7.1f);
        var bike = Bicycle.instance;
        var xz = new Vector2(bike.transform.position.x, bike.transform.position.z);
        var road = World.instance.GetNearestRoad(xz);
        // The bike is put 60% along the road's first driving lane, facing along the road, and left
        // 0.1 s to settle before its start is recorded.
        Play.MoveBike(road.DrivingLanes[0].PointOnLaneT(0.6f));
        bike.transform.rotation = Quaternion.LookRotation(road.Direction);
        Play.Run(0.1f);
        var start = bike.transform.position;
        float axle = bike.Axel.localEulerAngles.z;
        // Holding the left button pedals: after 1 s the speed must be 7 to 9, the bike must have
        // gone over 3 units along the road, the axle must have turned, and the camera must have
        // widened past 81 degrees and stayed within 8 units.
        Input.SetMouseButton(0, true);
        Play.Run(1);
        Assert.InRange(bike.Velocity.magnitude, 7, 9);
        Assert.True(Vector3.Dot(bike.transform.position - start, road.Direction) > 3);
        Assert.NotEqual(axle, bike.Axel.localEulerAngles.z);
        Assert.True(bike.HasPedaled);
        Assert.True(GameCamera.instance.GetComponent<Camera>().fieldOfView > 81);
        Assert.True(Vector3.Distance(GameCamera.instance.transform.position, bike.transform.position) < 8);
        Assert.Equal(0, bike.transform.position.y, 2);

        Play.Run(1.5f);
        // After 2.5 s of pedaling the speed must be 17 to 20.01; the extra 0.01 allows for float
        // rounding at 20.
        Assert.InRange(bike.Velocity.magnitude, 17, 20.01f);
        // The right button brakes: the bike skids with particles and skid sound, and 2 s after the
        // pedal is released it is almost stopped without counting as a hit.
        Input.SetMouseButton(1, true);
        Play.Run(0.1f);
        Assert.True(bike.IsSkidding && bike.SkidParticles.enableEmission);
        Assert.True(bike.GetComponentsInChildren<SkidSound>()[0].GetComponent<AudioSource>().volume > 0);
        Input.SetMouseButton(0, false);
        Play.Run(2);
        Assert.False(bike.WasHit);
        Assert.True(bike.Velocity.magnitude < 0.2f);
        Input.SetMouseButton(1, false);

        // Off the road, on the sidewalk's outer side, the top speed eases down to the off-road cap.
        var sidewalk = World.GetNearestSidewalkPoint(road, xz);
        // The sign of the dot product tells which side of the road the sidewalk point lies on, so
        // the 2.5-unit shift always moves away from the road.
        sidewalk += road.PerpDirection * (Vector3.Dot(sidewalk - road.StartPos, road.PerpDirection) > 0 ? 2.5f : -2.5f);
        // Range(-2, 14) checks offsets -2 to 11 along the road; the point moves on in 3-unit steps
        // until no prop or building lies in that stretch, so the test ride is not blocked.
        while (Enumerable.Range(-2, 14).Any(i => Physics.BoxCastAll(sidewalk + road.Direction * i + Vector3.up * 50, Vector3.one, Vector3.down)
            .Any(h => h.collider.GetComponent<Prop>() != null || h.collider.GetComponent<Building>() != null)))
            sidewalk += road.Direction * 3;
        Play.MoveBike(sidewalk);
        bike.transform.rotation = Quaternion.LookRotation(road.Direction);
        bike.Velocity = bike.transform.forward * 20;
        Play.Run(0.5f);
        Assert.False(bike.WasHit);
        // Launched at 20, the bike slows to 14 to 15.1 within 0.5 s and rides 0.2 units higher
        // than on the road.
        Assert.InRange(bike.Velocity.magnitude, 14, 15.1f);
        Assert.Equal(0.2f, bike.transform.position.y, 2);

        float heading = bike.transform.eulerAngles.y;
        Input.SetAxis("Mouse X", 0.5f);
        Play.Run(0.25f);
        Input.SetAxis("Mouse X", 0);
        // Adding 360 and taking the remainder turns any yaw change into 0 to 360; for example, a
        // heading of 350 that becomes 10 gives 20, which is in range.
        Assert.InRange((bike.transform.eulerAngles.y - heading + 360) % 360, 5, 180);
        // A roll below 360 tips the bike's top toward its right: the rider leans into the turn.
        Assert.InRange(bike.transform.localEulerAngles.z, 340, 355);

        var minimap = MinimapCamera.instance;
        // N turns off the minimap's rotation with the rider and sets its yaw to 0; scrolling down
        // by 10 for 0.5 s must then shrink its view by more than 50.
        Input.SetKey(KeyCode.N, true);
        Play.Run(1f / 60f);
        Assert.False(minimap.FollowPlayerRot);
        Assert.Equal(0, minimap.transform.eulerAngles.y, 2);
        float size = minimap.Cam.orthographicSize;
        Input.mouseScrollDelta = new Vector2(0, -10);
        Play.Run(0.5f);
        Assert.True(minimap.Cam.orthographicSize < size - 50);
    }

    [Fact]
    public void CrashIntoMovingVehicleRespawnsOnSidewalkAndCountsAchievements()
    {
        Play.Start();
        Play.Run(0.5f);
        var sim = TrafficSimulation.instance;

        // A slow bump into a parked car only bounces the bike back.
        var parked = sim.VehicleObjects.First(v => v.MatchingVehicle.Parked);
        // A speed of 0.05 into a parked car must end at zero velocity with no hit.
        Play.MoveBike(parked.transform.position);
        Bicycle.instance.Velocity = Bicycle.instance.transform.forward * 0.05f;
        Play.Run(0.1f);
        Assert.False(Bicycle.instance.WasHit);
        Assert.Equal(0, Bicycle.instance.Velocity.magnitude);

        for (int crash = 1; crash <= 20; crash++)
        {
            var bike = Bicycle.instance;
            // Each round picks a vehicle that is moving faster than 1 and not already stopped, so
            // every crash is a new hit.
            var car = sim.VehicleObjects.First(v => v.MatchingVehicle.Velocity > 1 && !v.MatchingVehicle.Stopped);
            Play.MoveBike(car.transform.position);
            Play.Run(1f / 60f);
            Assert.True(bike.WasHit);
            Assert.True(car.MatchingVehicle.Stopped);
            Play.Run(2.1f);
            Assert.NotEqual(bike, Bicycle.instance);
            // Unity's Object truth test gives false once the old bike has been destroyed.
            Assert.False(bike);
            var respawn = Bicycle.instance.transform.position;
            var road = World.instance.GetNearestRoad(new Vector2(respawn.x, respawn.z));
            Assert.Contains(Physics.RaycastAll(respawn + Vector3.up * 10, Vector3.down), h => h.collider.CompareTag("sidewalk"));
            // The respawned bike must face along the nearest road, in either direction, to within
            // 3 decimal places.
            Assert.Equal(1, Mathf.Abs(Vector3.Dot(Bicycle.instance.transform.forward, road.Direction)), 3);
            Assert.False(car.MatchingVehicle.Stopped);
            Assert.DoesNotContain(GameManager.instance.AllProps, p => Vector3.Distance(p.transform.position, respawn) < 5);
            // Play.Start resets the bike's static hit counter, so here ACH_1 appears at the first
            // crash and stays at one line, while ACH_2 reads 0 for crashes 1 to 19 and 1 from
            // crash 20.
            Assert.Equal(1, Play.Count("Achievement unlocked: ACH_1"));
            Assert.Equal(crash < 20 ? 0 : 1, Play.Count("Achievement unlocked: ACH_2"));
        }
    }

    [Fact]
    public void RaceStartsInTheCircleCountsDownAndCompletesWithRecordAndUnlocks()
    {
        Play.Start();
        Play.Run(7.1f);
        var game = GameManager.instance;
        var ui = GameUI.instance;
        var first = Play.Mission("First race");
        var second = Play.Mission("Second race");
        // The second race stays hidden until the first one is completed.
        Assert.False(second.gameObject.activeSelf);

        Play.MoveBike(first.transform.position);
        Play.Run(0.1f);
        Assert.Same(first, game.ActiveMission);
        // Entering the circle starts a countdown shown as "5!" and takes control away from the
        // rider.
        Assert.Equal("5!", ui.CountdownText.text);
        Assert.False(game.PlayerCanControl);
        Assert.Equal(4, game.ActiveTargetPoints.Count);
        // The time limit is the distance through the targets divided by 14; for example, 700 units
        // give 50 s.
        Assert.Equal(GameManager.DetermineDistanceBetweenPoints(game.ActiveTargetPoints) / 14, game.DeliveryTime, 3);
        Assert.All(game.ActiveTargetPoints, t => Assert.True(Vector3.Distance(t.transform.position, first.transform.position) <= 500));
        var targets = game.ActiveTargetPoints.Select(t => t.transform.position).ToList();

        // Pedaling during the countdown has no effect: after 4.8 s the bike still stands, and at 5
        // s "GO!" gives control back.
        Input.SetMouseButton(0, true);
        Play.Run(4.8f);
        Assert.True(Bicycle.instance.Velocity.magnitude < 0.1f);
        Play.Run(0.2f);
        Assert.Equal("GO!", ui.CountdownText.text);
        Assert.True(game.PlayerCanControl);
        Input.SetMouseButton(0, false);
        Assert.Equal("0/4", ui.DeliveryGoalsText.text);

        for (int i = 0; i < 3; i++)
        {
            // Index 0 is used each time because a reached target leaves ActiveTargetPoints, so the
            // next one moves to the front.
            Play.MoveBike(game.ActiveTargetPoints[0].transform.position);
            Play.Run(1f / 60f);
            Assert.Equal((i + 1) + "/4", ui.DeliveryGoalsText.text);
        }
        // The next target's minimap marker must lie within the minimap's view radius on the ground
        // plane, with 0.01 of tolerance.
        var marker = game.ActiveTargetPoints[0].GetComponentInChildren<MinimapTargetPoint>().transform.position - MinimapCamera.instance.transform.position;
        marker.y = 0;
        Assert.True(marker.magnitude <= MinimapCamera.instance.Cam.orthographicSize + 0.01f);

        // R pressed as the last target is reached does not restart the race that just ended.
        Play.MoveBike(game.ActiveTargetPoints[0].transform.position);
        Input.SetKey(KeyCode.R, true);
        Play.Run(1f / 60f);
        Input.SetKey(KeyCode.R, false);
        Assert.Same(first, game.CompletedMission);
        Assert.Null(game.ActiveMission);
        Assert.True(first.BestTime > 0);
        // The remaining time is shown as two-digit minutes and seconds, followed by a new-record
        // note.
        Assert.Matches(@"^First race completed!\n<size=60>\d\d:\d\d remaining!\n\(new record!\)</size>$", ui.MissionDescriptionText.text);
        Assert.True(second.IsUnlocked && second.gameObject.activeSelf);
        // The completed mission's own minimap marker switches to the completed material.
        Assert.Same(TrafficSimulation.instance.MinimapMissionCompletedMaterial, first.GetComponentInChildren<MinimapTargetPoint>().GetComponent<Renderer>().material);

        // Raced again, the same seed lays out the same targets.
        Play.Run(5);
        Play.MoveBike(first.transform.position);
        Play.Run(1f / 60f);
        Assert.Equal(targets, game.ActiveTargetPoints.Select(t => t.transform.position));
    }

    [Fact]
    public void RaceFailsOnTimeOutAndRestartsWithR()
    {
        Play.Start();
        Play.Run(1f / 60f);
        var game = GameManager.instance;
        var first = Play.Mission("First race");
        Play.MoveBike(first.transform.position);
        Play.Run(0.1f);
        Play.MoveBike(first.transform.position + Vector3.right * 30);
        // The bike is moved 30 units off the circle, and the wait covers the 5 s countdown plus
        // the time limit plus 0.1 s; for example, a 40 s limit means 45.1 s.
        Play.Run(5 + game.DeliveryTime + 0.1f);
        Assert.Same(first, game.FailedMission);
        Assert.Null(game.ActiveMission);
        Assert.Equal("First race failed!\nPress R to retry!", GameUI.instance.MissionDescriptionText.text);
        // A failed race stores no best time.
        Assert.Equal(0, first.BestTime);

        Input.SetKey(KeyCode.R, true);
        Play.Run(1f / 60f);
        // R restarts the failed race at once: the bike returns to the mission's position and four
        // new targets are laid out.
        Assert.Same(first, game.ActiveMission);
        Assert.Null(game.FailedMission);
        Assert.Equal(first.transform.position.x, Bicycle.instance.transform.position.x, 3);
        Assert.Equal(4, game.ActiveTargetPoints.Count);
    }

    [Fact]
    public void CompletingEveryRaceCompletesTheGame()
    {
        Play.Start();
        Play.Run(1f / 60f);
        var game = GameManager.instance;
        Play.CompleteRace(Play.Mission("First race"));
        Assert.False(game.GameCompleted);
        // Play.Mission also searches UnlockAtEndPoints, so it finds "Random race" before the race
        // joins MissionPoints.
        var end = Play.Mission("Random race");
        Assert.False(end.gameObject.activeSelf);

        Play.CompleteRace(Play.Mission("Second race"));
        // Completing the first two races completes the game, logs ACH_0 and ACH_4 once each, and
        // moves the random race into MissionPoints, shown and unlocked.
        Assert.True(game.GameCompleted);
        Assert.StartsWith("You completed all races!", GameUI.instance.MissionDescriptionText.text);
        Assert.Equal(1, Play.Count("Achievement unlocked: ACH_0"));
        Assert.Equal(1, Play.Count("Achievement unlocked: ACH_4"));
        Assert.True(end.IsUnlocked && end.gameObject.activeSelf);
        Assert.Contains(end, game.MissionPoints);
        // After 10 s the completion message must have been replaced.
        Play.Run(10);
        Assert.DoesNotContain("You completed all races!", GameUI.instance.MissionDescriptionText.text);

        Play.CompleteRace(end);
        Assert.Same(end, game.CompletedMission);
        Assert.Equal(1, Play.Count("Achievement unlocked: ACH_3"));

        var car = TrafficSimulation.instance.VehicleObjects.First(v => v.MatchingVehicle.Velocity > 1);
        Play.MoveBike(car.transform.position);
        // After a crash and 2.2 s the respawned bike is a clone of the golden bike; "(Clone)" is
        // the suffix Unity's Instantiate adds to names.
        Play.Run(2.2f);
        Assert.Equal("Golden bicycle(Clone)", Bicycle.instance.name);
    }

    [Fact]
    public void ProgressIsSavedOnQuitAndLoadedOnTheNextStartUntilF2WipesIt()
    {
        var save = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        // Both starts use the same save path, so the second start loads what the first stored.
        Play.Start(save);
        Play.Run(1f / 60f);
        var first = Play.Mission("First race");
        Play.CompleteRace(first);
        float best = first.BestTime;
        // Quit sends OnApplicationQuit to every behaviour, and progress must be written on that
        // path.
        Application.Quit();
        Assert.True(Engine.HasQuit);

        Play.Start(save);
        Play.Run(1f / 60f);
        var game = GameManager.instance;
        first = Play.Mission("First race");
        Assert.Equal(best, first.BestTime);
        Assert.Contains(first, game.CompletedMissions);
        Assert.True(Play.Mission("Second race").IsUnlocked && Play.Mission("Second race").gameObject.activeSelf);

        Input.SetKey(KeyCode.F2, true);
        // Holding F2 for 1.9 s must leave the game as it is, but 2.1 s must rebuild it with a new
        // GameManager, so the hold time needed falls between the two.
        Play.Run(1.9f);
        Assert.Same(game, GameManager.instance);
        Play.Run(0.2f);
        Input.SetKey(KeyCode.F2, false);
        Assert.NotSame(game, GameManager.instance);
        // GetString also gives "" for a key that does not exist, so the save is either removed or
        // blanked.
        Assert.Equal("", PlayerPrefs.GetString("save"));
        Play.Run(1f / 60f);
        Assert.False(Play.Mission("Second race").IsUnlocked);
        Assert.Equal(0, Play.Mission("First race").BestTime);
    }

    [Fact]
    public void MTogglesMotionBlur()
    {
        Play.Start();
        var profile = GameManager.instance.GetComponent<UnityEngine.PostProcessing.PostProcessingBehaviour>().profile;
        // M stays held for six frames yet toggles only once, so the toggle runs on the key-down
        // frame; the second press toggles back, and ACH_5 is still logged only once.
        Input.SetKey(KeyCode.M, true);
        Play.Run(0.1f);
        Assert.True(profile.motionBlur.enabled);
        Input.SetKey(KeyCode.M, false);
        Play.Run(0.1f);
        Input.SetKey(KeyCode.M, true);
        Play.Run(0.1f);
        Assert.False(profile.motionBlur.enabled);
        Assert.Equal(1, Play.Count("Achievement unlocked: ACH_5"));
    }

    [Fact]
    public void PropsAreScatteredAroundTheRiderAndFollowHim()
    {
        Play.Start();
        Play.Run(2f / 60f);
        var props = GameManager.instance.AllProps;
        Assert.Equal(Play.All<Prop>().Count, props.Count);
        Vector3 rider = Bicycle.instance.transform.position;
        // At least 400 props lie within 500 units of the rider, and fewer than 5 sit over a road.
        Assert.True(props.Count(p => Vector3.Distance(p.transform.position, rider) <= 500) >= 400);
        Assert.True(props.Count(p => OverRoad(p.transform.position)) < 5);

        // The move is about 652 units (550 across and 350 back); within one frame the same prop
        // list must again have at least 400 props near the rider, so the existing props are moved
        // rather than replaced.
        Play.MoveBike(rider + Vector3.right * 550 + Vector3.back * 350);
        Play.Run(1f / 60f);
        rider = Bicycle.instance.transform.position;
        Assert.True(props.Count(p => Vector3.Distance(p.transform.position, rider) <= 500) >= 400);
    }

    [Fact]
    public void ShortcutAppearsOnTheMinimapOnceTheRiderComesNear()
    {
        Play.Start();
        Play.Run(1f / 60f);
        var shortcut = Play.All<Shortcut>().Single();
        var end = shortcut.transform.GetChild(0).position;
        // The box spans the shortcut's width and 15 units along it at the midpoint of its two
        // ends; it must hit the shortcut and no building.
        var over = Physics.BoxCastAll((shortcut.transform.position + end) * 0.5f + Vector3.up * 50, new Vector3(shortcut.Width / 2, 0.1f, 15), Vector3.down);
        Assert.Contains(over, h => h.collider.GetComponent<Shortcut>() != null);
        Assert.DoesNotContain(over, h => h.collider.GetComponent<Building>() != null);
        // Before the rider comes near, the shortcut has a single mesh.
        Assert.Single(shortcut.GetComponentsInChildren<MeshFilter>());

        Play.MoveBike(end);
        Play.Run(1f / 60f);
        // Arriving at the shortcut's end adds child 1, a minimap copy that shares the same mesh
        // instance and uses the minimap shortcut material.
        var copy = shortcut.transform.GetChild(1);
        Assert.Equal("minimap shortcut", copy.name);
        Assert.Equal(11, copy.gameObject.layer);
        Assert.Same(shortcut.GetComponent<MeshFilter>().mesh, copy.GetComponent<MeshFilter>().mesh);
        Assert.Same(TrafficSimulation.instance.MinimapShortcutMaterial, copy.GetComponent<Renderer>().material);
    }
}
