/*
 * Fills the scene in a fixed order: it fills prefab templates, then creates scene roots through
 * Root, which leaves each root inactive and records it in roots. Then it activates the traffic
 * simulation by itself and takes it off that list. Road lookups and physics casts against
 * buildings and props need that world, so they work only after this point. The shortcut, the NPC,
 * three mission points and the rider's bike are then placed along the road nearest a fixed point,
 * and every remaining root is activated in the order it was created. Child, Mat, Renderer, Text
 * and BoxMesh are the small builders that everything else uses.
 */
using System.Collections.Generic;
using System.Linq;
using Generics.Dynamics;
using UnityEngine;
using UnityEngine.PostProcessing;
using UnityEngine.UI;

/// <summary>
/// Builds the scene the game's scripts expect, from blank placeholders: prefabs under an inactive
/// "Prefabs" object, then the scene objects, built inactive and activated together as a scene loads.
/// </summary>
public static class SceneBuilder
{
    /// <summary>
    /// The roots made by Root during the current Build, waiting to be activated together at its
    /// end.
    /// </summary>
    static List<GameObject> roots;

    public static void Build(string sceneName)
    {
        // A new list on each call means each load activates only its own objects.
        roots = new List<GameObject>();
        var prefabs = new GameObject("Prefabs");
        // Templates sit under this inactive parent, so their scripts never run; a Child of it is
        // inactive in the hierarchy too.
        prefabs.SetActive(false);

        // The simulation's fields are all set while its root is still inactive, before it wakes
        // further down.
        var traffic = Root("TrafficSimulation").AddComponent<TrafficSimulation>();
        traffic.TimeScale = 1;
        traffic.MinimapMissionCompletedMaterial = Mat("Minimap mission completed");
        traffic.MinimapMissionMaterial = Mat("Minimap mission");
        traffic.ActiveIndicatorMaterial = Mat("Indicator on");
        traffic.InactiveIndicatorMaterial = Mat("Indicator off");
        traffic.ActiveBrakeMaterial = Mat("Brake on");
        traffic.InactiveBrakeMaterial = Mat("Brake off");
        traffic.ActiveLightMaterial = Mat("Light on");
        traffic.InactiveLightMaterial = Mat("Light off");
        traffic.MinimapRoadMaterial = Mat("Minimap road");
        traffic.MinimapShortcutMaterial = Mat("Minimap shortcut");
        traffic.SidewalkMaterial = Mat("Sidewalk");
        traffic.ActiveGreen = Mat("Green on");
        traffic.InactiveGreen = Mat("Green off");
        traffic.ActiveRed = Mat("Red on");
        traffic.InactiveRed = Mat("Red off");
        traffic.ActiveOrange = Mat("Orange on");
        traffic.InactiveOrange = Mat("Orange off");
        traffic.VehicleMaterials.Add(Mat("Paint red"));
        traffic.VehicleMaterials.Add(Mat("Paint blue"));

        var road = Child(prefabs, "Road");
        road.tag = "road";
        road.AddComponent<MeshFilter>();
        road.AddComponent<MeshRenderer>().material = Mat("Asphalt");
        traffic.RoadObjectPrefab = road.AddComponent<RoadObject>();
        var lines = Child(road, "Lines");
        lines.AddComponent<MeshFilter>();
        lines.AddComponent<MeshRenderer>().material = Mat("Road lines");

        // The vehicle templates differ only in length and height. For example, the bus at 12 by 3
        // gets a body from (-0.9, 0, -6) to (0.9, 3, 6), with its head light and indicators at z 6
        // and its brake light at z -6.
        traffic.CarVehiclePrefab = Vehicle(prefabs, "Car", 4.6f, 1.5f);
        traffic.HatchbackPrefab = Vehicle(prefabs, "Hatchback", 4f, 1.5f);
        traffic.BusVehiclePrefab = Vehicle(prefabs, "Bus", 12f, 3f);
        traffic.TruckVehiclePrefab = Vehicle(prefabs, "Truck", 8f, 2.8f);

        // Three lamp renderers stacked 0.6 apart: red on top, orange in the middle, green at the
        // bottom.
        var lamp = Child(prefabs, "Lamp").AddComponent<ActualTrafficLight>();
        lamp.RedRend = Renderer(Child(lamp.gameObject, "Red", new Vector3(0, 0.6f, 0)), "Lamp");
        lamp.OrangeRend = Renderer(Child(lamp.gameObject, "Orange"), "Lamp");
        lamp.GreenRend = Renderer(Child(lamp.gameObject, "Green", new Vector3(0, -0.6f, 0)), "Lamp");
        var post = Child(prefabs, "Traffic light post");
        post.AddComponent<BoxCollider>();
        Renderer(post, "Post");
        traffic.TrafficLightObjectPrefab = post.AddComponent<TrafficLightObject>();
        traffic.TrafficLightObjectPrefab.ActualLightPrefab = lamp;
        traffic.TrafficLightBlock = Child(prefabs, "Light arm");
        Renderer(traffic.TrafficLightBlock, "Post");

        traffic.BuildingPrefab = Building(prefabs, "Building");
        traffic.Building2Prefab = Building(prefabs, "Building round");

        // The sidewalk template is flattened to 0.2 high.
        var sidewalk = Child(prefabs, "Sidewalk", Vector3.zero, new Vector3(1, 0.2f, 1));
        sidewalk.AddComponent<Sidewalk>();
        for (int i = 0; i < 2; i++)
        {
            // For i = 0 the half sits at x -0.25, and for i = 1 at x 0.25. Each is 0.5 wide, so
            // together the halves span the parent's full unit width.
            var half = Child(sidewalk, "sidewalk nobuilding", new Vector3(i == 0 ? -0.25f : 0.25f, 0.5f, 0), new Vector3(0.5f, 1, 1));
            half.AddComponent<BoxCollider>();
            half.AddComponent<MeshRenderer>().material = traffic.SidewalkMaterial;
        }
        traffic.SidewalkPrefab = sidewalk;

        traffic.PropPrefabs.Add(Prop(prefabs, "Bin", new Vector3(0.8f, 1, 0.8f)));
        traffic.PropPrefabs.Add(Prop(prefabs, "Bench", new Vector3(2, 1, 0.8f)));

        var target = Child(prefabs, "Target point");
        var targetPoint = target.AddComponent<TargetPoint>();
        // A flat 5 by 5 ring just above the target's origin; the minimap marker follows the target
        // object itself.
        targetPoint.WorldTransform = Child(target, "Ring", new Vector3(0, 0.1f, 0), new Vector3(5, 0.2f, 5)).transform;
        Renderer(targetPoint.WorldTransform.gameObject, "Target");
        MinimapMarker(target);

        traffic.BicyclePrefab = Bike(prefabs, "Bicycle", "Bike paint");
        traffic.GoldenBicyclePrefab = Bike(prefabs, "Golden bicycle", "Gold");

        var game = Root("GameManager").AddComponent<GameManager>();
        game.gameObject.AddComponent<PostProcessingBehaviour>().profile = new PostProcessingProfile();
        game.TargetPointPrefab = targetPoint;

        var canvas = Root("Canvas");
        var ui = canvas.AddComponent<GameUI>();
        // The four HUD texts go under a "HUD" child, while the title and subtitle sit directly on
        // the canvas. PrintHud reads all six.
        ui.UIParent = Child(canvas, "HUD").transform;
        ui.TimeText = Text(ui.UIParent.gameObject, "Time");
        ui.MissionDescriptionText = Text(ui.UIParent.gameObject, "Mission description");
        Text(ui.MissionDescriptionText.gameObject, "Shadow").gameObject.AddComponent<CopyParentText>();
        ui.DeliveryGoalsText = Text(ui.UIParent.gameObject, "Delivery goals");
        ui.CountdownText = Text(ui.UIParent.gameObject, "Countdown");
        ui.Title = Text(canvas, "Title");
        ui.Title.text = "Bike courier";
        ui.Subtitle = Text(canvas, "Subtitle");
        ui.Subtitle.text = "Left mouse pedals, right brakes, both skid, the mouse steers";

        var camera = Root("Game camera");
        camera.AddComponent<Camera>().fieldOfView = 80;
        var gameCamera = camera.AddComponent<GameCamera>();
        gameCamera.ActiveMode = GameCamera.CameraMode.OnBike;
        gameCamera.FollowOffset = new Vector3(0, 2.5f, 0);
        gameCamera.LookOffset = Vector3.up;
        gameCamera.FollowDist = 5;
        gameCamera.FovAmplitude = 0.5f;
        var minimap = Root("Minimap camera");
        // An orthographic size of 550 shows 1100 units from top to bottom of the minimap.
        minimap.AddComponent<Camera>().orthographicSize = 550;
        minimap.AddComponent<MinimapCamera>();
        Renderer(Root("Minimap player"), "Minimap player").gameObject.AddComponent<MinimapPlayer>();
        Root("Mouse").AddComponent<LockMouse>();
        Root("Props").AddComponent<PropSpawner>();

        // The world is built as the traffic simulation wakes; the rest is placed beside the road
        // the rider starts on.
        traffic.gameObject.SetActive(true);
        // Taking it off the list keeps the final loop from activating it a second time. Having it
        // awake from here on is what lets the road and collider queries below work.
        roots.Remove(traffic.gameObject);
        // The Vector2 holds world x 600 and z 400.
        var start = World.instance.GetNearestRoad(new Vector2(600, 400));
        // The bike's spot is searched from t 0.3 onward.
        var spot = FreeSidewalkSpot(start, 0.3f);

        // The shortcut's strip runs 30 along z from 10 beyond the sidewalk, where no building or prop stands.
        var shortcutOffset = start.PerpDirection * 10;
        // The box is centred 15 ahead of the offset with a half length of 15, so it covers exactly
        // the 30 from the shortcut's start to its End child. Its search starts at t 0.6.
        var shortcutSpot = FreeSidewalkSpot(start, 0.6f, shortcutOffset + Vector3.forward * 15, new Vector3(2.5f, 0.1f, 15));
        // The shortcut's start lies 10 beyond the sidewalk point along the road's perpendicular.
        var shortcut = Root("Shortcut", SidewalkPoint(start, shortcutSpot) + shortcutOffset);
        shortcut.AddComponent<MeshFilter>();
        Renderer(shortcut, "Shortcut");
        Child(shortcut, "End", new Vector3(0, 0, 30));
        shortcut.AddComponent<Shortcut>();

        // The NPC stands at t 0.8 on the sidewalk without a clearance check.
        var npc = Root("Npc", SidewalkPoint(start, 0.8f)).AddComponent<Npc>();
        npc.ManRenderer = Child(npc.gameObject, "Man").AddComponent<MeshRenderer>();
        // Four material slots in this order; the NPC's separate colour fields come next.
        npc.ManRenderer.materials = new[] { Mat("Pants"), Mat("Skin"), Mat("Shirt"), Mat("Shoes") };
        npc.SkinColor = new Color(0.9f, 0.7f, 0.6f);
        npc.ShirtColor = new Color(0.2f, 0.4f, 0.8f);
        npc.PantsColor = new Color(0.2f, 0.2f, 0.2f);
        npc.ShoesColor = new Color(0.5f, 0.3f, 0.1f);

        // The missions are set just ahead of the bike's spot, with no clearance check. For
        // example, with spot 0.3 they land at t 0.36, 0.55 and 0.7.
        var first = Mission("First race", SidewalkPoint(start, spot + 0.06f), "Easy");
        var second = Mission("Second race", SidewalkPoint(start, spot + 0.25f), "Medium");
        var end = Mission("Random race", SidewalkPoint(start, spot + 0.4f), "Hard");
        // Finishing the first mission unlocks the second. The second starts locked and uses two
        // fixed targets at t 0.1 and 0.9 of the start road instead of random ones.
        first.MissionsToUnlock.Add(second);
        second.IsUnlocked = false;
        second.UseRandomPoints = false;
        second.TargetPoints.Add(Root("Second race target 1", RoadObject.GetRoadPos(start, 0.1f, 1)).transform);
        second.TargetPoints.Add(Root("Second race target 2", RoadObject.GetRoadPos(start, 0.9f, 1)).transform);
        end.UnlockAtEnd = true;
        end.Seed = -1;

        // With no prefab parent, Root makes this bike a scene root, so it wakes with the final
        // loop. It faces along the start road.
        var bike = Bike(null, "Bicycle", "Bike paint");
        bike.transform.position = SidewalkPoint(start, spot);
        bike.transform.rotation = Quaternion.LookRotation(start.Direction);

        // Roots wake in creation order: game manager, canvas, cameras, minimap player, mouse,
        // props, shortcut, NPC, missions, second-race targets, then the bike.
        foreach (var root in roots)
            root.SetActive(true);
    }

    /// <summary>
    /// The first place on the road's right sidewalk, from t on, where nothing stands in the bike's way,
    /// or in a box of those half extents at that offset from it.
    /// </summary>
    static float FreeSidewalkSpot(Road road, float t, Vector3 offset = default(Vector3), Vector3? halfExtents = null)
    {
        // Casts down from 50 above the point, with a 4 by 4 footprint unless half extents are
        // given. Only Prop and Building hits count, and t steps 0.01 until none remain.
        while (Physics.BoxCastAll(SidewalkPoint(road, t) + offset + Vector3.up * 50, halfExtents ?? new Vector3(2, 0.1f, 2), Vector3.down)
            .Any(hit => hit.collider.GetComponent<Prop>() != null || hit.collider.GetComponent<Building>() != null))
            t += 0.01f;
        return t;
    }

    static Vector3 SidewalkPoint(Road road, float t)
    {
        // Takes the road point at t, then moves to the sidewalk middle on that point's side at
        // ground height, through World.GetNearestSidewalkPoint.
        var p = RoadObject.GetRoadPos(road, t, 1);
        return World.GetNearestSidewalkPoint(road, new Vector2(p.x, p.z));
    }

    static GameObject Root(string name, Vector3 position = default(Vector3))
    {
        var go = new GameObject(name);
        // Inactive until Build's final loop, so components added to it afterwards do not wake
        // early.
        go.SetActive(false);
        go.transform.position = position;
        roots.Add(go);
        return go;
    }

    static GameObject Child(GameObject parent, string name, Vector3 localPosition = default(Vector3), Vector3? localScale = null)
    {
        var go = new GameObject(name);
        // Passing false keeps the local values rather than the world pose; position and scale are
        // then set explicitly.
        go.transform.SetParent(parent.transform, false);
        go.transform.localPosition = localPosition;
        go.transform.localScale = localScale ?? Vector3.one;
        return go;
    }

    static Material Mat(string name)
    {
        // Every call returns a new material, even for a name used before.
        return new Material(Shader.Find("Standard")) { name = name };
    }

    static Renderer Renderer(GameObject go, string material)
    {
        var r = go.AddComponent<MeshRenderer>();
        r.material = Mat(material);
        return r;
    }

    static Text Text(GameObject parent, string name)
    {
        return Child(parent, name).AddComponent<Text>();
    }

    /// <summary>
    /// A mesh that holds only its bounds, for the colliders that fit themselves to it.
    /// </summary>
    static void BoxMesh(GameObject go, Vector3 min, Vector3 max)
    {
        var mesh = new Mesh();
        // Two corner vertices are enough to give bounds from min to max. Callers add the
        // BoxCollider after this, so it can fit those bounds.
        mesh.vertices = new[] { min, max };
        mesh.RecalculateBounds();
        go.AddComponent<MeshFilter>().mesh = mesh;
    }

    static VehicleObject Vehicle(GameObject prefabs, string name, float length, float height)
    {
        var go = Child(prefabs, name);
        // The body is 1.8 wide and centred on its length, with its base at y 0.
        BoxMesh(go, new Vector3(-0.9f, 0, -length / 2), new Vector3(0.9f, height, length / 2));
        go.AddComponent<BoxCollider>();
        go.AddComponent<AudioSource>();
        var v = go.AddComponent<VehicleObject>();
        v.MainRenderer = Renderer(Child(go, "Body"), "Paint");
        v.LeftIndicators.Add(Renderer(Child(go, "Indicator left", new Vector3(-0.8f, 0.8f, length / 2)), "Indicator"));
        v.RightIndicators.Add(Renderer(Child(go, "Indicator right", new Vector3(0.8f, 0.8f, length / 2)), "Indicator"));
        v.BrakeLights.Add(Renderer(Child(go, "Brake light", new Vector3(0, 0.8f, -length / 2)), "Brake light"));
        v.NormalLights.Add(Renderer(Child(go, "Head light", new Vector3(0, 0.8f, length / 2)), "Head light"));
        return v;
    }

    static Building Building(GameObject prefabs, string name)
    {
        var go = Child(prefabs, name);
        go.AddComponent<BoxCollider>();
        go.AddComponent<MeshRenderer>();
        var b = go.AddComponent<Building>();
        b.BuildingMaterials.Add(Mat("Concrete"));
        b.BuildingMaterials.Add(Mat("Brick"));
        return b;
    }

    static Prop Prop(GameObject prefabs, string name, Vector3 size)
    {
        var go = Child(prefabs, name);
        BoxMesh(go, new Vector3(-size.x / 2, 0, -size.z / 2), new Vector3(size.x / 2, size.y, size.z / 2));
        // Props collide as triggers only, and FreeSidewalkSpot looks for their component.
        go.AddComponent<BoxCollider>().isTrigger = true;
        Renderer(go, name);
        return go.AddComponent<Prop>();
    }

    static void MinimapMarker(GameObject owner)
    {
        var marker = Child(owner, "Minimap marker");
        Renderer(marker, "Minimap marker");
        // The marker points back to the object it belongs to.
        marker.AddComponent<MinimapTargetPoint>().TargetPoint = owner.transform;
    }

    static MissionPoint Mission(string name, Vector3 position, string difficulty)
    {
        // Each mission point is a scene root at the given spot, with its own minimap marker.
        var go = Root(name, position);
        MinimapMarker(go);
        var mission = go.AddComponent<MissionPoint>();
        mission.Name = name;
        mission.Difficulty = difficulty;
        return mission;
    }

    /// <summary>
    /// The bike and its rider: every part, sound and transform the bike's scripts use, a
    /// Rigidbody, and a trigger collider raised off the ground.
    /// </summary>
    static Bicycle Bike(GameObject prefabs, string name, string paint)
    {
        // A null parent makes the rider's scene bike; otherwise the bike is a template.
        var go = prefabs == null ? Root(name) : Child(prefabs, name);
        // The collider box spans y 0.5 to 1.8 and z from -0.9 to 0.9.
        BoxMesh(go, new Vector3(-0.3f, 0.5f, -0.9f), new Vector3(0.3f, 1.8f, 0.9f));
        go.AddComponent<BoxCollider>().isTrigger = true;
        go.AddComponent<Rigidbody>().isKinematic = true;
        Renderer(go, paint);
        var bike = go.AddComponent<Bicycle>();
        // Both bike templates and the scene bike get the same tuning.
        bike.Acc = 4;
        bike.SlowAcc = 4;
        bike.Deacc = 10;
        bike.SkidDeacc = 8;
        bike.Friction = 1;
        bike.SteerFriction = 0.05f;
        bike.SteeringSensitivity = 1;
        bike.SteeringAngleSpeed = 1;
        bike.SteerExeggeration = -1;
        bike.MaxSteerExeggeration = 20;
        bike.Axel = Child(go, "Front axle", new Vector3(0, 0.35f, 0.55f)).transform;
        bike.BackWheelAxle = Child(go, "Back axle", new Vector3(0, 0.35f, -0.55f)).transform;
        bike.Handlebars = Child(go, "Handlebars", new Vector3(0, 1, 0.45f)).transform;
        bike.LPedal = Child(go, "Left pedal", new Vector3(-0.1f, 0.3f, 0)).transform;
        bike.RPedal = Child(go, "Right pedal", new Vector3(0.1f, 0.3f, 0)).transform;
        bike.DefaultBoneRootTransform = Child(go, "Riding pose", new Vector3(0, 1.1f, -0.1f)).transform;
        bike.StandingBoneRootTransform = Child(go, "Standing pose", new Vector3(0, 1.3f, 0)).transform;
        // One Hips transform serves as both ManTransform and BoneRoot, and it starts at the riding
        // pose's local position.
        bike.ManTransform = bike.BoneRoot = Child(go, "Hips", new Vector3(0, 1.1f, -0.1f)).transform;
        // The chest is parented to the hips, so it moves with them.
        bike.ChestTransform = Child(bike.ManTransform.gameObject, "Chest", new Vector3(0, 0.4f, 0)).transform;
        Child(go, "IK").AddComponent<InverseKinematics>();
        bike.HitSource = Child(go, "Hit sound").AddComponent<AudioSource>();
        bike.TargetHitSource = Child(go, "Target sound").AddComponent<AudioSource>();
        bike.MissionCompletedSource = Child(go, "Mission completed sound").AddComponent<AudioSource>();
        bike.MissionFailedSource = Child(go, "Mission failed sound").AddComponent<AudioSource>();
        bike.SkidParticles = Child(go, "Sparks").AddComponent<ParticleSystem>();
        var woosh = Child(go, "Woosh", new Vector3(1.5f, 1, 0));
        woosh.AddComponent<AudioSource>();
        woosh.AddComponent<WooshSound>();
        var wheel = Child(go, "Wheel sound");
        wheel.AddComponent<AudioSource>();
        wheel.AddComponent<BikeWheelLoop>();
        var breathing = Child(go, "Breathing");
        breathing.AddComponent<AudioSource>();
        breathing.AddComponent<BreathingLoop>();
        var skid = Child(go, "Skid sound");
        skid.AddComponent<AudioSource>();
        skid.AddComponent<SkidSound>();
        return bike;
    }
}
