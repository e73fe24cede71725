/*
 * Tests the traffic model that the traffic jobs run on. It covers IDM acceleration, lane geometry
 * and neighbour lookups, and the clockwise junction that World.CreateCwIntersection builds from
 * two crossing roads. It also covers the junction's single traffic light, vehicles driven by
 * World.Update, and nearest-road and spawn-point queries. Most tests start from Junction, which
 * clears the engine, installs an inactive Bicycle as the player and registers four three-lane
 * roads. World.Update moves vehicles along lanes, and the light's current pattern decides the
 * state of each lane connection.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The traffic model the traffic jobs rest on: IDM, lanes, lights, junctions and placement.
/// </summary>
public class TrafficTests
{
    /// <summary>
    /// Shorthand for the connection state a red light gives, used in the assertions below.
    /// </summary>
    static readonly LaneConnection.ConnectionState Stop = LaneConnection.ConnectionState.AlwaysStop;

    /// <summary>
    /// A junction at the origin: A runs north, B east (clockwise from A); 3 lanes each.
    /// </summary>
    static World Junction(out Road inA, out Road outA, out Road inB, out Road outB)
    {
        // The engine is cleared so no state leaks from earlier tests. Bicycle.instance supplies
        // the player position that GetPositionNearPlayer reads. Roads end 10 units from the
        // origin, leaving a 20 by 20 box for the junction.
        Engine.Clear();
        var rider = new GameObject("rider");
        rider.SetActive(false);
        Bicycle.instance = rider.AddComponent<Bicycle>();
        var world = new World();
        inA = new Road(new Vector3(0, 0, -110), new Vector3(0, 0, -10), 3);
        outA = new Road(new Vector3(0, 0, 10), new Vector3(0, 0, 110), 3);
        inB = new Road(new Vector3(-110, 0, 0), new Vector3(-10, 0, 0), 3);
        outB = new Road(new Vector3(10, 0, 0), new Vector3(110, 0, 0), 3);
        world.Roads.AddRange(new[] { inA, outA, inB, outB });
        world.CreateCwIntersection(inA, outA, inB, outB);
        return world;
    }

    [Fact]
    public void IdmAcceleratesOnAFreeRoadAndBrakesForObstacles()
    {
        // The cases pass the distance ahead, the vehicle's own speed and the speed of the one
        // ahead. They show 4 as the acceleration from rest on a free road and 18 as the speed
        // where it falls to zero.
        var car = new IDMModel(18, 2.2f, 3, 4, 6);
        Assert.Equal(4, car.CalculateAcceleration(10000, 0, 0), 2);
        Assert.Equal(0, car.CalculateAcceleration(10000, 18, 18), 2);
        Assert.InRange(car.CalculateAcceleration(20, 15, 5), -100, -6);
        Assert.InRange(car.CalculateAcceleration(10, 10, 0), -100, -6);
        Assert.InRange(car.CalculateAcceleration(50, 10, 10), 0, 4);
        // A zero gap gives a very large but finite braking value, not infinity.
        float touching = car.CalculateAcceleration(0, 5, 0);
        Assert.True(touching < -1000 && !float.IsInfinity(touching));
    }

    [Fact]
    public void LanesLieSideBySideLeftToRightAndKnowTheirVehicles()
    {
        // Lanes are 3.5 apart and centred on the road line, with lane 0 on the left for a
        // northbound road. PointOnLane(10, 1) moves 10 along the lane and 1 sideways, to x = -2.5.
        Junction(out var road, out _, out _, out _);
        var left = road.Lanes[0];
        var right = road.Lanes[2];
        Assert.Equal(new Vector3(-3.5f, 0, -110), left.StartPos);
        Assert.Equal(new Vector3(3.5f, 0, -10), right.EndPos);
        Assert.Equal(100, left.Length, 3);
        Assert.Equal(new Vector3(-2.5f, 0, -100), left.PointOnLane(10, 1));
        Assert.Equal(new Vector3(3.5f, 0, -60), right.PointOnLaneT(0.5f));
        Assert.Same(left, road.LeftMost);
        Assert.Same(right, road.RightMost);

        // Constructing a Vehicle places it on its lane: the lookups below find it without adding
        // it to world.Vehicles. Fractions 0.2 and 0.5 of the 100-long lane put the vehicles at 20
        // and 50.
        var a = new Vehicle(left, 0.2f) { Length = 4 };
        var b = new Vehicle(left, 0.5f) { Length = 10 };
        Assert.Equal(20, a.Trajectory.Current.PositionOnLane, 3);
        // GetNext skips the asking vehicle and counts a vehicle exactly at the given position, so
        // 50 still finds b but 51 does not. GetPrevious from 20 does not return a, which sits at
        // 20.
        Assert.Same(b.Trajectory.Current, left.GetNext(20, a));
        Assert.Same(b.Trajectory.Current, left.GetNext(50, a));
        Assert.Null(left.GetNext(51, a));
        Assert.Same(a.Trajectory.Current, left.GetPrevious(50, b));
        Assert.Null(left.GetPrevious(20, b));
        // At 60, a length of 6 is blocked while 4.5 fits. At 80, a length of 6 is free.
        Assert.False(left.PositionFree(0.6f, 6));
        Assert.True(left.PositionFree(0.6f, 4.5f));
        Assert.True(left.PositionFree(0.8f, 6));
    }

    [Fact]
    public void CwIntersectionConnectsStraightOnAndTurnsUnderOneLight()
    {
        var world = Junction(out var inA, out var outA, out var inB, out var outB);
        // Each incoming lane goes straight into the matching lane. The rightmost lane of A also
        // turns right into B's rightmost lane, and B's leftmost lane also turns left into A's
        // leftmost lane. Outgoing lanes have no connections.
        Assert.Equal(new[] { outA.Lanes[0], outA.Lanes[1], outA.Lanes[2], outB.Lanes[2] }, inA.Lanes.SelectMany(l => l.Connections).Select(c => c.EndLane));
        Assert.Equal(new[] { outB.Lanes[0], outA.Lanes[0], outB.Lanes[1], outB.Lanes[2] }, inB.Lanes.SelectMany(l => l.Connections).Select(c => c.EndLane));
        Assert.Empty(outA.Lanes.SelectMany(l => l.Connections));

        var light = Assert.Single(world.TrafficLights);
        var junction = Assert.Single(world.Intersections);
        Assert.Same(junction, light.CorrespondingIntersection);
        Assert.Same(inA, junction.InRoad);
        Assert.Same(inB, junction.CrossInRoad);
        Assert.Same(outB, junction.CrossOutRoad);
        Assert.All(light.Connections, c => Assert.Same(light, c.CorrespondingLight));
        var g = TrafficLight.LColor.Green; var o = TrafficLight.LColor.Orange; var r = TrafficLight.LColor.Red;
        var expected = new[] { new[] { g, r }, new[] { o, r }, new[] { r, g }, new[] { r, o } };
        for (int p = 0; p < 4; p++)
        {
            var colors = light.Patterns[p].LightColors;
            // The first four connections belong to road A and the last four to road B. The
            // patterns run: A green, A orange, B green, B orange. Green lasts 10 and orange 3.
            Assert.Equal(Enumerable.Repeat(expected[p][0], 4).Concat(Enumerable.Repeat(expected[p][1], 4)), colors);
            Assert.Equal(p % 2 == 0 ? 10 : 3, light.Patterns[p].EnabledTime);
        }
    }

    [Fact]
    public void ActiveConnectionsFollowTheLight()
    {
        Junction(out var inA, out _, out _, out _);
        var light = World.instance.TrafficLights[0];
        var lane = inA.RightMost;
        // The straight connection and the right turn from inA's rightmost lane are both active.
        Assert.Equal(2, lane.ActiveConnections.Count);
        Assert.All(lane.ActiveConnections, c => Assert.Equal(LaneConnection.ConnectionState.DontStop, c.CurrentState));
        light.GoToNextPattern();
        Assert.Equal(LaneConnection.ConnectionState.StopIfAllowed, lane.ActiveConnections[0].CurrentState);
        light.GoToNextPattern();
        Assert.Equal(2, lane.ActiveConnections.Count);
        Assert.Equal(Stop, lane.ActiveConnections[0].CurrentState);
        // From pattern 2, 10 time units end B's green and 3 more end B's orange, which wraps back
        // to pattern 0.
        light.Update(10);
        light.Update(3);
        Assert.Equal(0, light.CurPatternIndex);

        var deadEnd = new Road(Vector3.zero, Vector3.forward * 50, 1).Lanes[0];
        // A lane with no outgoing connections has an empty active list.
        Assert.Empty(deadEnd.ActiveConnections);
    }

    [Fact]
    public void VehicleStopsShortOfRedLineThenTurnsThroughTheJunctionOnGreen()
    {
        var world = Junction(out var inA, out var outA, out _, out var outB);
        var light = world.TrafficLights[0];
        light.GoToNextPattern();
        light.GoToNextPattern();
        // Two steps select pattern 2, where A is red, and a time scale of 0 freezes it there. The
        // car starts at 50 on the 100-long lane going 10, and 1800 frames give it 30 s to stop.
        light.LightTimeScale = 0;
        var car = new Vehicle(inA.RightMost, 0.5f) { Length = 5, Velocity = 10 };
        world.Vehicles.Add(car);
        for (int i = 0; i < 1800; i++)
            world.Update(1f / 60f);
        Assert.Same(inA.RightMost, car.Trajectory.Current.Lane);
        Assert.True(car.Velocity < 0.1f);
        Assert.InRange(car.Trajectory.DistanceToLaneEnd(), 0, 4);

        // Resetting Timer and advancing twice returns to pattern 0, so A is green.
        light.LightTimeScale = 1;
        light.Timer = 0;
        light.GoToNextPattern();
        light.GoToNextPattern();
        bool curved = false;
        // The loop ends as soon as the car's lane belongs to another road, with 600 frames (10 s)
        // as a limit. curved records whether the car was ever changing lanes while listed in the
        // junction's vehicles.
        for (int i = 0; i < 600 && car.Trajectory.Current.Lane.Road == inA; i++)
        {
            world.Update(1f / 60f);
            curved |= car.Trajectory.isChangingLanes && light.CorrespondingIntersection.Vehicles.Contains(car);
        }
        Assert.True(curved);
        for (int i = 0; i < 60; i++)
            world.Update(1f / 60f);
        Assert.Contains(car.Trajectory.Current.Lane, new[] { outA.RightMost, outB.RightMost });
        Assert.Empty(light.CorrespondingIntersection.Vehicles);
        Assert.True(car.Velocity > 3);
    }

    [Fact]
    public void NearestRoadAndSidewalkPoint()
    {
        var world = Junction(out var inA, out _, out _, out var outB);
        // Vector2 coordinates map to x and z. (30,-60) is nearest to inA on the z axis, and
        // (60,30) is nearest to outB along the x axis.
        Assert.Same(inA, world.GetNearestRoad(new Vector2(30, -60)));
        Assert.Same(outB, world.GetNearestRoad(new Vector2(60, 30)));
        // Half the three-lane road width plus half the sidewalk width gives the sidewalk's centre
        // line.
        float middle = 3 * Road.LaneWidth / 2 + Sidewalk.SidewalkWidth / 2;
        Assert.Equal(new Vector3(middle, 0, -60), World.GetNearestSidewalkPoint(inA, new Vector2(30, -60)));
        // A point past the road's end is clamped to its end at z = -10. A point at negative x
        // lands on the left sidewalk.
        Assert.Equal(new Vector3(-middle, 0, -10), World.GetNearestSidewalkPoint(inA, new Vector2(-1, 40)));
    }

    [Fact]
    public void PositionNearPlayerLiesInItsRingAndOnAFreeSpot()
    {
        var world = Junction(out var inA, out var outA, out var inB, out var outB);
        Bicycle.instance.transform.position = new Vector3(0, 0, -60);
        for (int i = 0; i < 20; i++)
        {
            // With the player at z = -60, every result must lie 30 to 100 from it. With false as
            // the fourth argument, it must not be a parking lane.
            Assert.True(world.GetPositionNearPlayer(30, 100, 5, false, out var lane, out var pos));
            Assert.InRange(Vector3.Distance(lane.PointOnLane(pos, 0), Bicycle.instance.transform.position), 30, 100);
            Assert.False(lane.IsParkingLane);
        }

        world.Roads.Clear();
        var only = new Road(new Vector3(0, 0, -30), new Vector3(0, 0, -10), 1);
        world.Roads.Add(only);
        // A 20-long vehicle fills the only 20-long lane, so no free spot exists for either value
        // of the flag.
        new Vehicle(only.Lanes[0], 0.5f) { Length = 20 };
        Assert.False(world.GetPositionNearPlayer(0, 100, 5, false, out _, out _));
        Assert.False(world.GetPositionNearPlayer(0, 100, 5, true, out _, out _));
    }
}
