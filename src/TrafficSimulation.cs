/*
 * Builds a city at startup: a grid of one-way roads joined by crossings, then sidewalks with
 * props, traffic light posts, buildings and vehicles, and afterwards advances the simulation each
 * frame. Awake calls BuildWorld, which runs the stages in a fixed order because each later stage
 * finds earlier objects by physics casts and object names. Sidewalks stop where they meet another
 * road's collider, light posts look for sidewalks, and buildings avoid colliders whose names
 * contain "nobuilding". Layout uses a fixed random seed; vehicles and light timers use the
 * restored random state. Update steps World and then each VehicleObject.
 */
using Priority_Queue;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TrafficSimulation : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; if more than one instance exists, the one that woke last is kept.
    /// </summary>
    public static TrafficSimulation instance;

    public List<Prop> PropPrefabs = new List<Prop>();

    public Material MinimapMissionCompletedMaterial;
    public Material MinimapMissionMaterial;

    public Material ActiveIndicatorMaterial;
    public Material InactiveIndicatorMaterial;
    public Material ActiveBrakeMaterial;
    public Material InactiveBrakeMaterial;
    public Material ActiveLightMaterial;
    public Material InactiveLightMaterial;
    public Material MinimapRoadMaterial;
    public Material MinimapShortcutMaterial;

    public Material SidewalkMaterial;

    public VehicleObject CarVehiclePrefab;
    public VehicleObject TruckVehiclePrefab;
    public VehicleObject BusVehiclePrefab;
    public VehicleObject HatchbackPrefab;

    public TrafficLightObject TrafficLightObjectPrefab;

    public Bicycle BicyclePrefab;
    public Bicycle GoldenBicyclePrefab;

    public Material ActiveGreen;
    public Material InactiveGreen;
    public Material ActiveRed;
    public Material InactiveRed;
    public Material ActiveOrange;
    public Material InactiveOrange;

    public RoadObject RoadObjectPrefab;
    public Building BuildingPrefab;
    public Building Building2Prefab;
    public GameObject SidewalkPrefab;

    public GameObject TrafficLightBlock;

    /// <summary>
    /// Holds the roads, intersections, traffic lights and vehicles that this component fills in and
    /// steps forward in Update.
    /// </summary>
    public World World = new World();

    /// <summary>
    /// Multiplies Time.deltaTime before it reaches World.Update, so 0 freezes the simulation and 2
    /// runs it at double speed.
    /// </summary>
    public float TimeScale;

    public List<Material> VehicleMaterials = new List<Material>();

    /// <summary>
    /// Every vehicle view made by SpawnVehicle; Update refreshes each one after the world step.
    /// </summary>
    public List<VehicleObject> VehicleObjects = new List<VehicleObject>();

    public float blockWidth;
    public float blockHeight;
    public int horCount;
    public int vertCount;

    /// <summary>
    /// Set by BuildWorld and used by the building spawners to scale their random positions.
    /// </summary>
    public float worldWidth;
    public float worldHeight;

    /// <summary>
    /// Created lazily by whichever building spawner runs first, then shared by both.
    /// </summary>
    GameObject buildingParent;

    void Awake()
    {
        // Assigned before BuildWorld, so code that runs during the build can already reach this
        // component through instance.
        instance = this;

        BuildWorld();
    }

    private void BuildWorld()
    {
        // These locals shadow the same-named fields; of the sizes, BuildWorld writes only
        // worldWidth and worldHeight to fields.
        float blockWidth = 240;
        float blockHeight = 100;
        // Leaves 35 units free at each grid node for the crossing: long roads are 205 units and
        // short roads 65 units.
        float blockLongRoadLength = blockWidth - 35f;
        float blockShortRoadLength = blockHeight - 35f;
        int horCount = 6;
        int vertCount = 10;

        // With 6 columns of 240 units and 10 rows of 100 units, the road grid spans 1200 by 900
        // units.
        worldWidth = (horCount - 1) * blockWidth;
        worldHeight = (vertCount - 1) * blockHeight;

        // Seeding with a constant makes road lanes, parking, sidewalk props and buildings come out
        // the same on every run; the saved state is put back before vehicles are spawned.
        Random.State beforeState = Random.state;
        Random.InitState(1337);

        MakeBlocks(blockWidth, blockHeight, blockLongRoadLength, blockShortRoadLength, horCount, vertCount);

        GameObject roadParent = new GameObject();
        roadParent.name = "Roads";
        roadParent.transform.position = Vector3.zero;
        roadParent.transform.localScale = Vector3.one;
        roadParent.transform.rotation = Quaternion.identity;

        // Roads must exist as colliders before BuildSidewalks, because sidewalk extent is found by
        // raycasting down onto them.
        foreach (Road r in World.Roads)
        {
            RoadObject ro = Instantiate(RoadObjectPrefab);
            ro.BuildRoad(r);

            //MINIMAP ROAD:
            RoadObject ro2 = Instantiate(ro);
            ro2.GetComponent<Renderer>().material = MinimapRoadMaterial;
            ro2.gameObject.layer = 11;
            ro2.transform.position = ro.transform.position;
            Destroy(ro2.GetComponent<Collider>());
            // Because the copy becomes a child, moving the road to the origin on the next lines
            // carries the copy along by the same amount.
            ro2.transform.SetParent(ro.transform, true);
            ro2.name = "minimap road";

            ro.transform.position = Vector3.zero;
            ro.transform.SetParent(roadParent.transform, true);
        }

        // Sidewalks come before traffic lights, because post placement checks for sidewalk
        // colliders.
        BuildSidewalks();
        BuildTrafficLights();

        // Buildings come after roads, since placement rejects spots over colliders named with
        // "nobuilding"; 200 large boxes, 200 small boxes and 100 cylinders go inside the grid.
        for (int i = 0; i < 200; i++)
        {
            SpawnCubeBuilding();
        }
        for (int i = 0; i < 200; i++)
        {
            SpawnCubeBuilding(0, true);
        }
        for (int i = 0; i < 100; i++)
        {
            SpawnCylinderBuilding();
        }
        // Buildings around the world's edge, beyond the roads.
        for (int i = 0; i < 100; i++)
        {
            SpawnCubeBuilding(0.3f);
        }

        Random.state = beforeState;

        // Spawned with the restored random state, so traffic differs between runs while the city
        // stays the same.
        for (int i = 0; i < 100; i++)
        {
            SpawnVehicleInWorld(VehicleType.Car);
        }
        for (int i = 0; i < 100; i++)
        {
            SpawnVehicleInWorld(VehicleType.Hatchback);
        }
        for (int i = 0; i < 20; i++)
        {
            SpawnVehicleInWorld(VehicleType.Bus);
        }
        for (int i = 0; i < 30; i++)
        {
            SpawnVehicleInWorld(VehicleType.DeliveryTruck);
        }
        for (int i = 0; i < 150; i++)
        {
            SpawnParkedVehicle(VehicleType.Car);
        }
        for (int i = 0; i < 150; i++)
        {
            SpawnParkedVehicle(VehicleType.Hatchback);
        }

        // Random start times put the lights out of phase, so not every crossing switches together.
        foreach (TrafficLight t in World.TrafficLights)
        {
            t.Timer = Random.Range(0f, 20f);
        }

        // Runs after all spawns, so parked vehicles are varied as well.
        RandomizeVehicles();
    }

    /// <summary>
    /// Places one light post per intersection, walking the incoming road from its end (t = 1) back
    /// towards its start in steps of 0.005 and stopping at the first sample whose box cast hits no
    /// object named with "sidewalk". If none of the 201 samples qualifies, that intersection gets
    /// no post. Each post gets two horizontal arms at height 7: one to the centre line of the
    /// incoming road and one to the centre line of the crossing incoming road.
    /// </summary>
    private void BuildTrafficLights()
    {
        GameObject trafficLightParent = new GameObject("TrafficLights");

        foreach (World.Intersection i in World.Intersections)
        {
            bool stopLoop = false;
            for (float t = 1f; t >= 0f; t -= 0.005f)
            {
                // Decides which side of the road the post stands on: the sign of the lateral
                // offset flips when the crossing outgoing road turns to the right of the incoming
                // one.
                bool rightTurn = IsRightTurn(i.InRoad.Bound, i.CrossOutRoad.Bound);
                // The lateral offset is in units of half the road width, so 12 units beyond the edge
                // becomes a smaller fraction on wider roads; with 4 lanes of 3.5 units, 12 / 7 is
                // about 1.71.
                float roadOffset = 12f / (i.InRoad.Lanes.Count * Road.LaneWidth * 0.5f);
                float lanePosOffset = !rightTurn ? 1f + roadOffset : -1f - roadOffset;

                Vector3 pos = RoadObject.GetRoadPos(i.InRoad, t, lanePosOffset);
                // Box with half extents of 1 cast straight down from 100 units above the candidate
                // point.
                RaycastHit[] hits = Physics.BoxCastAll(pos + Vector3.up * 100, Vector3.one, Vector3.down);
                bool hitSidewalk = hits.Any(x => x.collider.gameObject.name.Contains("sidewalk"));

                if (!hitSidewalk)
                {
                    float lightPostHeight = 7;
                    float lightPostWidth = 0.2f;

                    TrafficLightObject posts = Instantiate(TrafficLightObjectPrefab);
                    posts.transform.position = pos;
                    posts.transform.localScale = new Vector3(lightPostWidth, lightPostHeight * 2 + 1, lightPostWidth);

                    // The arm runs from the top of the post to the road centre line (offset 0) at
                    // the same t, raised by the post height.
                    Vector3 postUpPos = pos + Vector3.up * lightPostHeight;
                    Vector3 postHorPos = RoadObject.GetRoadPos(i.InRoad, t, 0);
                    postHorPos += Vector3.up * lightPostHeight;

                    GameObject highPole = Instantiate(TrafficLightBlock);
                    // Centre at the midpoint, and scale set to the absolute x and z spans plus the
                    // pole width, which gives a straight arm because the roads are axis-aligned.
                    highPole.transform.position = (postHorPos + postUpPos) * 0.5f;
                    highPole.transform.localScale = new Vector3(Mathf.Abs(postHorPos.x - postUpPos.x) + lightPostWidth, lightPostWidth, Mathf.Abs(postHorPos.z - postUpPos.z) + lightPostWidth);
                    highPole.name = "in";
                    highPole.transform.SetParent(posts.transform, true);

                    //we also need a twin light at the crossing, along the reverse direction:
                    float crossT = Vector3.Dot(pos - i.CrossInRoad.StartPos, i.CrossInRoad.Direction) / i.CrossInRoad.Lanes[0].Length;
                    Vector3 postCrossHorPos = RoadObject.GetRoadPos(i.CrossInRoad, crossT, 0);
                    // Sets an absolute height of 7, whereas the first arm adds 7 to the road
                    // point's height.
                    postCrossHorPos.y = lightPostHeight;

                    GameObject highPole2 = Instantiate(TrafficLightBlock);
                    highPole2.transform.position = (postCrossHorPos + postUpPos) * 0.5f;
                    highPole2.transform.localScale = new Vector3(Mathf.Abs(postCrossHorPos.x - postUpPos.x) + lightPostWidth, lightPostWidth, Mathf.Abs(postCrossHorPos.z - postUpPos.z) + lightPostWidth);
                    highPole2.name = "cross in";
                    highPole2.transform.SetParent(posts.transform, true);


                    // Stores the intersection and both arm end points on the post object.
                    posts.Intersection = i;
                    posts.InLightPos = postHorPos;
                    posts.CrossInLightPos = postCrossHorPos;
                    posts.transform.SetParent(trafficLightParent.transform, true);
                    stopLoop = true;
                }

                if (stopLoop)
                    break;
            }
        }
    }

    /// <summary>
    /// Maps a pair of travel directions to true for a right turn and false for a left turn; for
    /// example North to East is right and North to West is left. Any pair not in the table, such as
    /// the same or opposite directions, reaches the throw.
    /// </summary>
    bool IsRightTurn(Road.RoadDirection from, Road.RoadDirection to)
    {
        if (from == Road.RoadDirection.North)
        {
            if (to == Road.RoadDirection.East)
                return true;
            else if (to == Road.RoadDirection.West)
                return false;
        }
        else if (from == Road.RoadDirection.South)
        {
            if (to == Road.RoadDirection.East)
                return false;
            else if (to == Road.RoadDirection.West)
                return true;
        }
        else if (from == Road.RoadDirection.East)
        {
            if (to == Road.RoadDirection.North)
                return false;
            else if (to == Road.RoadDirection.South)
                return true;

        }
        else if (from == Road.RoadDirection.West)
        {
            if (to == Road.RoadDirection.North)
                return true;
            else if (to == Road.RoadDirection.South)
                return false;
        }
        throw new System.Exception("eyy bro??? wtf is this??");
    }

    /// <summary>
    /// Builds two sidewalks per road, one on each side (rSide -1 and +1), each running along the
    /// road and extended past both ends until the extension would meet a different road. One random
    /// prop is scattered along the sidewalk for about every 15 units of lane length.
    /// </summary>
    void BuildSidewalks()
    {
        GameObject sidewalkParent = new GameObject("Sidewalks");

        foreach (Road curRoad in World.Roads)
        {
            for (float rSide = -1f; rSide <= 1f; rSide += 2f)
            {
                //2 sidewalks in each road!!
                List<Vector3> sidewalkVerts = new List<Vector3>();

                float sStart = float.MaxValue;
                float sEnd = float.MinValue;

                //where can we build a sidewalk?
                float multi = 1f;
                if (rSide == -1f)
                    multi = -1f;

                const float sStep = 0.005f;
                // Walks backwards from the road start in 0.005 steps, keeping the farthest point
                // not over another road's collider; hits on this same road are ignored because its
                // MatchingRoad equals curRoad.
                for (float s = 0; s >= -1f; s -= sStep)
                {
                    Vector3 pos01 = RoadObject.GetRoadPos(curRoad, s, rSide + multi * 0.04f);

                    RaycastHit[] hits = Physics.RaycastAll(pos01 + Vector3.up * 100, Vector3.down);

                    // Any collider named with "road" is assumed here to carry a RoadObject.
                    bool hitRoad = hits.Any(x => x.collider.gameObject.name.Contains("road") && x.collider.gameObject.GetComponent<RoadObject>().MatchingRoad != curRoad);

                    if (!hitRoad)
                    {
                        if (s < sStart)
                            sStart = s;
                    }
                    else
                    {
                        break;
                    }
                }

                // Same search forwards from the road end up to one road length past it, giving
                // sEnd as the farthest free point.
                for (float s = 1f; s <= 2f; s += sStep)
                {
                    Vector3 pos01 = RoadObject.GetRoadPos(curRoad, s, rSide + multi * 0.04f, true, 3f);

                    RaycastHit[] hits = Physics.RaycastAll(pos01 + Vector3.up * 100, Vector3.down);

                    // Unlike the backward pass, colliders named "road" without a RoadObject are
                    // skipped here rather than read.
                    bool hitRoad = hits.Any(x => x.collider.gameObject.name.Contains("road") && x.collider.gameObject.GetComponent<RoadObject>() != null && x.collider.gameObject.GetComponent<RoadObject>().MatchingRoad != curRoad);

                    if (!hitRoad)
                    {
                        if (s > sEnd)
                            sEnd = s;
                    }
                    else
                    {
                        break;
                    }
                }

                // The sidewalk covers the band from the road's edge out to SidewalkWidth, from sStart
                // to sEnd along the road.
                float sidewalkMiddle = rSide + multi * Sidewalk.SidewalkWidth / (curRoad.Lanes.Count * Road.LaneWidth);
                Vector3 sidewalkStart = RoadObject.GetRoadPos(curRoad, sStart, sidewalkMiddle);
                Vector3 sidewalkEnd = RoadObject.GetRoadPos(curRoad, sEnd, sidewalkMiddle);
                GameObject sidewalk = Instantiate(SidewalkPrefab);
                sidewalk.transform.position = (sidewalkStart + sidewalkEnd) * 0.5f;
                // The sidewalk's local z axis points along the road, so the z scale becomes its
                // length and x its width.
                sidewalk.transform.rotation = Quaternion.LookRotation(curRoad.Direction);
                sidewalk.transform.localScale = new Vector3(Sidewalk.SidewalkWidth, sidewalk.transform.localScale.y, Vector3.Distance(sidewalkStart, sidewalkEnd));
                sidewalk.GetComponent<Sidewalk>().MinT = sStart;
                sidewalk.GetComponent<Sidewalk>().MaxT = sEnd;
                sidewalk.transform.SetParent(sidewalkParent.transform, true);

                // One full SidewalkWidth measured in half-width units, used below to keep props on
                // the sidewalk.
                float additional_sidewalk_dist = Sidewalk.SidewalkWidth / (curRoad.Lanes.Count * Road.LaneWidth);
                // For example, a 205-unit lane gives 205 / 15 = 13.67, which rounds to 14 props.
                int propCount = Mathf.RoundToInt(curRoad.Lanes[0].Length / 15f);

                for (int i = 0; i < propCount; i++)
                {
                    // Each prop lies between 20% and 80% of the sidewalk width from the road edge,
                    // at a random point between the sidewalk's two ends.
                    Vector3 pos1 = RoadObject.GetRoadPos(curRoad, sStart, rSide + multi * additional_sidewalk_dist * Random.Range(0.2f, 0.8f));
                    Vector3 pos2 = RoadObject.GetRoadPos(curRoad, sEnd, rSide + multi * additional_sidewalk_dist * Random.Range(0.2f, 0.8f));

                    Vector3 pos = Vector3.Lerp(pos1, pos2, Random.value);
                    // Snaps the prop to the ground height at its spot.
                    pos.y = Bicycle.GroundHeight(pos);

                    // Needs at least one entry in PropPrefabs, since the chosen index is used
                    // directly.
                    Prop p = Instantiate(PropPrefabs[Random.Range(0, PropPrefabs.Count)]);
                    p.transform.position = pos;
                    p.transform.Rotate(Vector3.up, Random.value * 360f);
                }


            }
        }
    }

    /// <summary>
    /// Tries up to 500 random box sizes and spots until a downward box cast from 200 units above
    /// meets no collider whose name contains "nobuilding" (in any case), then places one building;
    /// after 500 failures nothing is placed. extra widens the area beyond the grid: at 0.3 x ranges
    /// over -360 to 1560 for a 1200-unit world.
    /// </summary>
    void SpawnCubeBuilding(float extra = 0, bool small = false)
    {
        if (buildingParent == null)
        {
            buildingParent = new GameObject("Buildings");
        }

        Vector3 pos;
        Vector3 size;

        bool valid = false;
        int iter = 0;
        do
        {
            pos = new Vector3(Random.Range(-extra, 1 + extra) * worldWidth, 0, Random.Range(-extra, 1 + extra) * worldHeight);

            // Whole-unit positions.
            pos.x = Mathf.Round(pos.x);
            pos.z = Mathf.Round(pos.z);

            if (!small)
            {
                size = new Vector3(Random.Range(30f, 100f), Random.Range(10f, 80f), Random.Range(30f, 100f));
            }
            else
            {
                size = new Vector3(Random.Range(10f, 40f), Random.Range(10f, 30f), Random.Range(10f, 40f));
            }

            // Raising the centre by half the height puts the base at ground level 0.
            pos.y += size.y * 0.5f;

            valid = true;

            // Half extents match the full building size, so the whole footprint is tested.
            RaycastHit[] hits = Physics.BoxCastAll(pos + Vector3.up * 200, size * 0.5f, Vector3.down);

            if (hits.Any(x => x.collider.gameObject.name.ToLower().Contains("nobuilding")))
            {
                valid = false;
            }

            iter++;
        } while (!valid && iter < 500);

        if (valid)
        {
            Building b = Instantiate(BuildingPrefab);
            b.transform.position = pos;
            b.transform.localScale = size;
            b.transform.SetParent(buildingParent.transform, true);
        }
    }

    /// <summary>
    /// Same retry scheme as SpawnCubeBuilding, but with a cylinder prefab of equal x and z scale,
    /// 10 to 40 across and 10 to 50 tall, tested by a sphere of radius xz cast downward.
    /// </summary>
    void SpawnCylinderBuilding(float extra = 0)
    {
        if (buildingParent == null)
        {
            buildingParent = new GameObject("Buildings");
        }

        Vector3 pos;
        Vector3 size;

        bool valid = false;
        int iter = 0;
        do
        {
            pos = new Vector3(Random.Range(-extra, 1 + extra) * worldWidth, 0, Random.Range(-extra, 1 + extra) * worldHeight);

            pos.x = Mathf.Round(pos.x);
            pos.z = Mathf.Round(pos.z);

            float xz = Random.Range(10, 40f);
            size = new Vector3(xz, Random.Range(10, 50f), xz);

            pos.y += size.y * 0.5f;

            valid = true;

            RaycastHit[] hits = Physics.SphereCastAll(pos + Vector3.up * 200, xz, Vector3.down);

            if (hits.Any(x => x.collider.gameObject.name.ToLower().Contains("nobuilding")))
            {
                valid = false;
            }

            iter++;
        } while (!valid && iter < 500);

        if (valid)
        {
            Building b = Instantiate(Building2Prefab);
            b.transform.position = pos;
            b.transform.localScale = size;
            b.transform.SetParent(buildingParent.transform, true);
        }
    }

    /// <summary>
    /// Left marks lane 0 as parking, Right the last lane, Both marks both outer lanes and None
    /// marks neither.
    /// </summary>
    private enum ParkingLane { Left, Right, Both, None };
    /// <summary>
    /// Lays out the grid in three passes: one road per segment between grid nodes, four-way
    /// crossings at inner nodes, T-crossings along the edges, plus four corner joins. horRoad[x, y]
    /// is the horizontal road starting in column x on row y; vertRoad[x, y] is the vertical road
    /// starting in row y on column x. Road directions alternate by row and column so neighbouring
    /// roads run opposite ways.
    /// </summary>
    private void MakeBlocks(float blockWidth, float blockHeight, float longRoadLength, float shortRoadLength, int horCount, int vertCount)
    {
        Road[,] horRoad = new Road[horCount, vertCount];
        Road[,] vertRoad = new Road[horCount, vertCount];

        int[] horLaneCount = new int[vertCount];
        int[] vertLaneCount = new int[vertCount];
        ParkingLane[] horParking = new ParkingLane[vertCount];
        ParkingLane[] vertParking = new ParkingLane[vertCount];

        // Per-row settings, used below for horizontal roads. Rows 0, vertCount - 2 and vertCount -
        // 1 get 4 lanes and Both; other rows get 5 to 7 lanes (the int upper bound is exclusive)
        // and a random parking choice: 20% Left, 20% Right, 30% Both, 30% None.
        for (int y = 0; y < vertCount; y++)
        {
            vertParking[y] = ParkingLane.Both;

            if (y == 0 || y >= vertCount - 2)
            {
                horLaneCount[y] = 4;
            }
            else
            {
                horLaneCount[y] = Random.Range(5, 8);

                float rand = Random.value;
                if (rand < 0.2f)
                {
                    vertParking[y] = ParkingLane.Left;
                }
                else if (rand < 0.4f)
                {
                    vertParking[y] = ParkingLane.Right;
                }
                else if (rand < 0.7f)
                {
                    vertParking[y] = ParkingLane.Both;
                }
                else
                {
                    vertParking[y] = ParkingLane.None;
                }
            }
        }

        // Per-column settings, used below for vertical roads: columns 0 and vertCount - 2 get 4
        // lanes with Both; other columns get 3 or 4 lanes and 30% Left, 30% Right, 40% None.
        for (int x = 0; x < vertCount; x++)
        {
            if (x == 0 || x == vertCount - 2)
            {
                vertLaneCount[x] = 4;
                horParking[x] = ParkingLane.Both;
            }
            else
            {
                vertLaneCount[x] = Random.Range(3, 5);

                float rand = Random.value;
                if (vertLaneCount[x] <= 2)
                {
                    horParking[x] = ParkingLane.None;
                }
                else if (rand < 0.3f)
                {
                    horParking[x] = ParkingLane.Left;
                }
                else if (rand < 0.6f)
                {
                    horParking[x] = ParkingLane.Right;
                }
                else
                {
                    horParking[x] = ParkingLane.None;
                }
            }
        }

        //make horizontal roads:
        for (int x = 0; x < horCount; x++)
        {
            for (int y = 0; y < vertCount; y++)
            {
                // Column horCount - 1 is the right edge and starts no horizontal road.
                if (x < horCount - 1)
                {
                    // Starts 17.5 units past the grid node (half of 240 - 205) so the road ends
                    // 17.5 units short of the next node; even rows start at the far end and run
                    // west.
                    Vector3 pos = new Vector3(x * blockWidth, 0, y * blockHeight) + Vector3.right * (blockWidth - longRoadLength) * 0.5f;
                    Vector3 dir = Vector3.right;

                    if (y % 2 == 0)
                    {
                        pos += longRoadLength * dir;
                        dir *= -1;
                    }

                    // The road takes the row's lane count and is added to World.Roads through
                    // SpawnRoad.
                    Road r = new Road(pos, dir, longRoadLength, horLaneCount[y]);
                    
                    ParkingLane parking = vertParking[y];
                    if (parking == ParkingLane.Both)
                    {
                        r.Lanes[0].IsParkingLane = true;
                        r.Lanes[r.Lanes.Count - 1].IsParkingLane = true;
                    }
                    else if (parking == ParkingLane.Left)
                    {
                        r.Lanes[0].IsParkingLane = true;
                    }
                    else if (parking == ParkingLane.Right)
                    {
                        r.Lanes[r.Lanes.Count - 1].IsParkingLane = true;
                    }

                    r.Lanes[0].IsParkingLane = true;
                    r.Lanes[r.Lanes.Count - 1].IsParkingLane = true;

                    r.Name = $"road long ({x},{y}) nobuilding";
                    horRoad[x, y] = r;

                    SpawnRoad(r);
                }

                // Vertical segment upward from node (x, y); odd columns start at the top end and
                // run south. For example x = 1, y = 0 starts at (240, 0, 82.5) and heads down to z
                // = 17.5.
                if (y < vertCount - 1)
                {
                    Vector3 pos = new Vector3(x * blockWidth, 0, y * blockHeight) + Vector3.forward * (blockHeight - shortRoadLength) * 0.5f;
                    Vector3 dir = Vector3.forward;

                    if (x % 2 == 1)
                    {
                        pos += shortRoadLength * dir;
                        dir *= -1;
                    }

                    Road r = new Road(pos, dir, shortRoadLength, vertLaneCount[x]);
                    r.Name = $"road short ({x},{y}) nobuilding";
                    vertRoad[x, y] = r;

                    ParkingLane parking = horParking[x];
                    if (parking == ParkingLane.Both)
                    {
                        r.Lanes[0].IsParkingLane = true;
                        r.Lanes[r.Lanes.Count - 1].IsParkingLane = true;
                    }
                    else if (parking == ParkingLane.Left)
                    {
                        r.Lanes[0].IsParkingLane = true;
                    }
                    else if (parking == ParkingLane.Right)
                    {
                        r.Lanes[r.Lanes.Count - 1].IsParkingLane = true;
                    }


                    SpawnRoad(r);
                }
            }
        }

        // The four-way crossing at node (x, y + 1) joins the vertical roads below and above it and
        // the horizontal roads to its left and right; edge columns and the top row are skipped
        // because those nodes are T-crossings or corners.
        for (int x = 0; x < horCount; x++)
        {
            for (int y = 0; y < vertCount; y++)
            {
                if (x == 0 || x == horCount - 1 || y == vertCount - 1)
                    continue;

                Road r_top = (y < vertCount - 1) ? vertRoad[x, y + 1] : null;
                Road r_right = vertRoad[x, y];
                Road r_left = (x > 0) ? horRoad[x - 1, y + 1] : null;
                Road r_bot = (y < vertCount - 1) ? horRoad[x, y + 1] : null;

                if (r_top != null && r_right != null && r_left != null && r_bot != null)
                {
                    // The order the four roads are passed in depends on row and column parity,
                    // which fix each road's direction.
                    if (y % 2 == 0)
                    {
                        if (x % 2 == 0)
                            World.CreateCwIntersection(r_right, r_top, r_left, r_bot);
                        else
                            World.CreateCwIntersection(r_left, r_bot, r_top, r_right);
                    }
                    else
                    {
                        if (x % 2 == 0)
                            World.CreateCwIntersection(r_bot, r_left, r_right, r_top);
                        else
                            World.CreateCwIntersection(r_top, r_right, r_bot, r_left);
                    }
                }
            }
        }

        // Bottom edge (row 0): the vertical road either ends at the edge row (South) or leaves it
        // (North), giving an inbound or outbound T-crossing; the horizontal pair is ordered by
        // which one heads West.
        for (int x = 1; x < horCount - 1; x++)
        {
            int y = 0;
            Road t_out = vertRoad[x, y];

            if (t_out.Bound == Road.RoadDirection.South)
            {

                if (horRoad[x, y].Bound == Road.RoadDirection.West)
                    World.CreateTIntersectionIn(t_out, horRoad[x, y], horRoad[x - 1, y], true);
                else
                    World.CreateTIntersectionIn(t_out, horRoad[x - 1, y], horRoad[x, y], true);
            }
            else if (t_out.Bound == Road.RoadDirection.North)
            {
                if (horRoad[x, y].Bound == Road.RoadDirection.West)
                    World.CreateTIntersectionOut(t_out, horRoad[x, y], horRoad[x - 1, y]);
                else
                    World.CreateTIntersectionOut(t_out, horRoad[x - 1, y], horRoad[x, y]);
            }
        }

        // Top edge, where the vertical roads of row vertCount - 2 meet row vertCount - 1; the
        // roles of South and North are swapped compared to the bottom edge.
        for (int x = 1; x < horCount - 1; x++)
        {
            int y = vertCount - 2;
            Road t_in = vertRoad[x, y];

            if (t_in.Bound == Road.RoadDirection.South)
            {
                if (horRoad[x, y + 1].Bound == Road.RoadDirection.West)
                    World.CreateTIntersectionOut(t_in, horRoad[x, y + 1], horRoad[x - 1, y + 1]);
                else
                    World.CreateTIntersectionOut(t_in, horRoad[x - 1, y + 1], horRoad[x, y + 1]);

            }
            else if (t_in.Bound == Road.RoadDirection.North)
            {
                if (horRoad[x, y + 1].Bound == Road.RoadDirection.West)
                    World.CreateTIntersectionIn(t_in, horRoad[x, y + 1], horRoad[x - 1, y + 1], true);
                else
                    World.CreateTIntersectionIn(t_in, horRoad[x - 1, y + 1], horRoad[x, y + 1], true);
            }
        }

        // Left edge: column 0 runs north under the parity rule, and the horizontal road leaving
        // the node at row y + 1 decides between an inbound and an outbound T-crossing.
        for (int y = 0; y < vertCount - 2; y++)
        {
            int x = 0;
            Road r_in = vertRoad[x, y];

            if (r_in.Bound == Road.RoadDirection.North)
            {

                if (horRoad[x, y + 1].Bound == Road.RoadDirection.West)
                    World.CreateTIntersectionIn(horRoad[x, y + 1], r_in, vertRoad[x, y + 1], true);
                else
                    World.CreateTIntersectionOut(horRoad[x, y + 1], r_in, vertRoad[x, y + 1]);
            }
        }

        // Right edge, column horCount - 1: vertical roads there run south because that column is
        // odd.
        for (int y = 0; y < vertCount - 2; y++)
        {
            int x = horCount - 1;
            Road r_out = vertRoad[x, y];

            if (r_out.Bound == Road.RoadDirection.South)
            {
                if (horRoad[x - 1, y + 1].Bound == Road.RoadDirection.West)
                    World.CreateTIntersectionOut(horRoad[x - 1, y + 1], vertRoad[x, y + 1], r_out);
                else
                    World.CreateTIntersectionIn(horRoad[x - 1, y + 1], vertRoad[x, y + 1], r_out, true);

            }
        }

        // Joins the four grid corners, each time from a road that ends at the corner to the road
        // that leaves it; for example the westbound bottom row feeds the northbound left column.
        ConnectRoads(horRoad[0, 0], vertRoad[0, 0]);
        ConnectRoads(vertRoad[0, vertCount - 2], horRoad[0, vertCount - 1]);
        ConnectRoads(horRoad[horCount-2, vertCount-1], vertRoad[horCount - 1, vertCount - 2]);
        ConnectRoads(vertRoad[horCount - 1, 0], horRoad[horCount - 2, 0]);
    }

    /// <summary>
    /// Links each driving lane of road1 to the lane with the same index on road2, clamped to
    /// road2's last driving lane: 4 lanes into 3 links 0, 1 and 2 straight across and lane 3 to
    /// lane 2.
    /// </summary>
    private void ConnectRoads(Road road1, Road road2)
    {
        for (int i = 0; i < road1.DrivingLanes.Count; i++)
        {
            int road2lane = Mathf.Min(road2.DrivingLanes.Count - 1, i);

            road1.DrivingLanes[i].ConnectToLane(road2.DrivingLanes[road2lane]);
        }
    }

    static Road InGoingRight(Road mainRoad, float roadLength, int laneCount)
    {
        Vector3 pos = mainRoad.EndPos + mainRoad.Direction * (laneCount - 0.5f) * Road.LaneWidth - mainRoad.PerpDirection * Road.LaneWidth * 0.5f;
        Road r = new Road(pos - mainRoad.PerpDirection * roadLength, pos, laneCount);
        return r;
    }

    static Road InGoingLeft(Road mainRoad, float roadLength, int laneCount)
    {
        Vector3 pos = mainRoad.EndPos + mainRoad.PerpDirection * (mainRoad.Lanes.Count - 0.5f) * Road.LaneWidth + mainRoad.Direction * Road.LaneWidth * 0.5f;
        Road r = new Road(pos + mainRoad.PerpDirection * roadLength, pos, laneCount);
        return r;
    }

    static Road OutGoingRight(Road mainRoad, float roadLength, int laneCount)
    {
        Vector3 pos = mainRoad.EndPos + mainRoad.PerpDirection * (mainRoad.Lanes.Count - 0.5f) * Road.LaneWidth + mainRoad.Direction * Road.LaneWidth * 0.5f;
        Road r = new Road(pos, pos + mainRoad.PerpDirection * roadLength, laneCount);
        return r;
    }

    static Road OutGoingLeft(Road mainRoad, float roadLength, int laneCount)
    {
        Vector3 pos = mainRoad.EndPos + mainRoad.Direction * Road.LaneWidth * 0.5f - mainRoad.PerpDirection * Road.LaneWidth * 0.5f;
        Road r = new Road(pos, pos - mainRoad.PerpDirection * roadLength, laneCount);
        return r;
    }

    /// <summary>
    /// Puts a moving vehicle on a random driving lane of a random road, between 10% and 90% along
    /// it, then registers it and creates its view.
    /// </summary>
    public Vehicle SpawnVehicleInWorld(VehicleType vehicleType)
    {
        Road r1 = World.Roads[Random.Range(0, World.Roads.Count)];
        Lane l1 = r1.DrivingLanes[Random.Range(0, r1.DrivingLanes.Count)];

        Vehicle vR1 = new Vehicle(l1, Random.Range(0.1f, 0.9f));
        SetVehicleType(vR1, vehicleType);


        SpawnVehicle(vR1);
        return vR1;
    }

    /// <summary>
    /// Sets the driver model and length per vehicle type; buses and delivery trucks are also barred
    /// from parking and unparking. Types not listed here keep their defaults.
    /// </summary>
    private void SetVehicleType(Vehicle veh, VehicleType vehicleType)
    {
        veh.VehicleType = vehicleType;
        if (vehicleType == VehicleType.Car)
        {
            veh.MyModel = new IDMModel(18, 2.2f, 3, 4, 6);
            veh.Length = 9;
        }
        else if (vehicleType == VehicleType.Hatchback)
        {
            veh.MyModel = new IDMModel(20, 2.2f, 3, 4, 6);
            veh.Length = 6;
        }
        else if (vehicleType == VehicleType.Bus)
        {
            veh.CanPark = false;
            veh.CanUnpark = false;
            veh.MyModel = new IDMModel(13, 2.2f, 3, 2, 6);
            veh.Length = 19;
        }
        else if (vehicleType == VehicleType.DeliveryTruck)
        {
            veh.CanPark = false;
            veh.CanUnpark = false;
            veh.Length = 12;
            veh.MyModel = new IDMModel(15, 2.2f, 3, 3, 6);
        }
    }

    /// <summary>
    /// Returns null when no road has a parking lane. Otherwise it keeps drawing a random parking
    /// lane and a position between 5% and 95% along it until PositionFree reports free space; the
    /// clearance asked for is 1.5 times a random 3.8 to 5, so an offset of 4 asks for 6.
    /// </summary>
    public Vehicle SpawnParkedVehicle(VehicleType vehicleType)
    {
        List<Road> parkingRoads = World.Roads.Where(x => x.ParkingLanes.Count > 0).ToList();

        if (parkingRoads.Count == 0)
            return null;

        Lane parkingLane;
        bool found = false;
        float pos; //pos on the lane
        float offset = Random.Range(3.8f, 5f);

        do
        {
            Road parking = parkingRoads[Random.Range(0, parkingRoads.Count)];
            
            parkingLane = parking.ParkingLanes[Random.Range(0, parking.ParkingLanes.Count)];
            pos = Random.Range(0.05f, 0.95f);

            found = parkingLane.PositionFree(pos, offset * 1.5f);

        } while (!found);

        // The vehicle is marked parked and stopped before its type is set and before it is
        // registered.
        Vehicle veh = new Vehicle(parkingLane, pos);
        veh.Parked = true;
        veh.Stopped = true;
        SetVehicleType(veh, vehicleType);

        SpawnVehicle(veh);
        // The lateral offset is applied after SpawnVehicle and uses opposite signs for lane 0 and
        // for other lanes, so the vehicle sits on the outer side of whichever edge lane it parked
        // in.
        if(parkingLane.LaneIndex == 0)
        {
            veh.Trajectory.Current.LanePositionOffset = -veh.ParkingOffset;
        }
        else
        {
            veh.Trajectory.Current.LanePositionOffset = veh.ParkingOffset;
        }
        veh.Stopped = true;
        return veh;
    }

    /// <summary>
    /// One random factor between 0.6 and 1.4 per vehicle scales its desired speed, acceleration and
    /// braking together, so a slow driver also accelerates and brakes more gently.
    /// </summary>
    void RandomizeVehicles()
    {
        foreach (Vehicle v in World.Vehicles)
        {
            float reduction = Random.Range(0.6f, 1.4f);
            v.MyModel.DesiredSpeed *= reduction;
            v.MyModel.MaxAcceleration *= reduction;
            v.MyModel.MaxDeacceleration *= reduction;
        }
    }

    /// <summary>
    /// Adds the vehicle to World.Vehicles before picking the prefab, so a vehicle of an unknown
    /// type is already registered when the exception is thrown.
    /// </summary>
    public void SpawnVehicle(Vehicle v)
    {
        World.Vehicles.Add(v);

        VehicleObject vehicleObject;
        if (v.VehicleType == VehicleType.Car)
        {
            vehicleObject = Instantiate(CarVehiclePrefab);
        }
        else if (v.VehicleType == VehicleType.Bus)
        {
            vehicleObject = Instantiate(BusVehiclePrefab);
        }
        else if (v.VehicleType == VehicleType.DeliveryTruck)
        {
            vehicleObject = Instantiate(TruckVehiclePrefab);
        }
        else if (v.VehicleType == VehicleType.Hatchback)
        {
            vehicleObject = Instantiate(HatchbackPrefab);
        }
        else
        {
            throw new System.Exception();
        }

        // Links the view to its vehicle and adds it to the list that Update refreshes.
        vehicleObject.MatchingVehicle = v;
        VehicleObjects.Add(vehicleObject);
    }

    /// <summary>
    /// Registers a road in the world; it does not create any scene object for it.
    /// </summary>
    public void SpawnRoad(Road r)
    {
        World.Roads.Add(r);
    }

    void Update()
    {
        // The world is stepped before the views are refreshed, so each view shows this frame's
        // state.
        World.Update(Time.deltaTime * TimeScale);

        foreach (VehicleObject vo in VehicleObjects)
        {
            vo.UpdateObject();
        }


        // Space resets every light's timer and moves it to its next pattern at the same moment.
        if (Input.GetKeyDown(KeyCode.Space))
        {
            foreach (TrafficLight t in World.TrafficLights)
            {
                t.Timer = 0;
                t.GoToNextPattern();
            }
        }
    }

    /// <summary>
    /// Editor view only: each lane is drawn as a red line and each vehicle on it as a cyan wire
    /// sphere of radius 1 at its lane position and lateral offset.
    /// </summary>
    private void OnDrawGizmos()
    {
        if (World != null)
        {
            if (World.Roads != null)
            {
                foreach (Road r in World.Roads)
                {
                    foreach (Lane l in r.Lanes)
                    {
                        Debug.DrawLine(l.StartPos, l.EndPos, Color.red);

                        Gizmos.color = Color.cyan;
                        foreach (var p in l.VehiclePositions)
                        {
                            Gizmos.DrawWireSphere(l.PointOnLane(p.PositionOnLane, p.LanePositionOffset), 1);
                        }
                    }
                }
            }
        }
    }
}
