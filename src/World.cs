using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The traffic model: roads, junctions, traffic lights and vehicles, stepped by Update.
/// </summary>
public class World
{
    public static World instance;

    public List<Road> Roads = new List<Road>();
    public List<Intersection> Intersections = new List<Intersection>();
    public List<TrafficLight> TrafficLights = new List<TrafficLight>();
    public List<Vehicle> Vehicles = new List<Vehicle>();

    public World()
    {
        instance = this;
    }

    public void Update(float deltaTime)
    {
        foreach (var t in TrafficLights)
            t.Update(deltaTime);
        foreach (var v in Vehicles)
            v.UpdateAccelerations(deltaTime);
        foreach (var v in Vehicles)
            v.UpdatePositions(deltaTime);
    }

    /// <summary>
    /// inA runs straight on into outA and inB into outB; inB runs clockwise from inA, so inA may
    /// turn right into outB and inB left into outA.
    /// </summary>
    public void CreateCwIntersection(Road inA, Road outA, Road inB, Road outB)
    {
        var aConnections = ConnectStraight(inA, outA);
        aConnections.Add(inA.RightMost.ConnectToLane(outB.RightMost));
        var bConnections = ConnectStraight(inB, outB);
        bConnections.Add(inB.LeftMost.ConnectToLane(outA.LeftMost));

        AddLight(aConnections, bConnections, inA, inB, outB);
    }

    /// <summary>
    /// sideIn joins the main road: every lane of both incoming roads leads into mainOut.
    /// </summary>
    public void CreateTIntersectionIn(Road sideIn, Road mainIn, Road mainOut, bool withLight)
    {
        var mainConnections = ConnectStraight(mainIn, mainOut);
        var sideConnections = ConnectStraight(sideIn, mainOut);

        if (withLight)
            AddLight(sideConnections, mainConnections, sideIn, mainIn, mainOut);
    }

    /// <summary>
    /// sideOut leaves the main road: the main road's lane on the side of the turn leads into it.
    /// </summary>
    public void CreateTIntersectionOut(Road sideOut, Road mainIn, Road mainOut)
    {
        ConnectStraight(mainIn, mainOut);
        if (Vector3.Dot(sideOut.Direction, mainIn.PerpDirection) > 0)
            mainIn.RightMost.ConnectToLane(sideOut.RightMost);
        else
            mainIn.LeftMost.ConnectToLane(sideOut.LeftMost);
    }

    static List<LaneConnection> ConnectStraight(Road from, Road to)
    {
        var connections = new List<LaneConnection>();
        for (int i = 0; i < from.DrivingLanes.Count; i++)
        {
            int toLane = Mathf.Min(to.DrivingLanes.Count - 1, i);
            connections.Add(from.DrivingLanes[i].ConnectToLane(to.DrivingLanes[toLane]));
        }
        return connections;
    }

    /// <summary>
    /// One light over both groups, in the order TrafficLightObject reads it: A green, A orange,
    /// then B green, B orange, the other group red meanwhile.
    /// </summary>
    void AddLight(List<LaneConnection> a, List<LaneConnection> b, Road inRoad, Road crossInRoad, Road crossOutRoad)
    {
        var connections = new List<LaneConnection>(a);
        connections.AddRange(b);
        var light = new TrafficLight(connections);

        light.AddPattern(Pattern(a.Count, b.Count, TrafficLight.LColor.Green, TrafficLight.LColor.Red, 10f));
        light.AddPattern(Pattern(a.Count, b.Count, TrafficLight.LColor.Orange, TrafficLight.LColor.Red, 3f));
        light.AddPattern(Pattern(a.Count, b.Count, TrafficLight.LColor.Red, TrafficLight.LColor.Green, 10f));
        light.AddPattern(Pattern(a.Count, b.Count, TrafficLight.LColor.Red, TrafficLight.LColor.Orange, 3f));

        var intersection = new Intersection();
        intersection.InRoad = inRoad;
        intersection.CrossInRoad = crossInRoad;
        intersection.CrossOutRoad = crossOutRoad;
        intersection.TrafficLight = light;
        light.CorrespondingIntersection = intersection;

        Intersections.Add(intersection);
        TrafficLights.Add(light);
    }

    static TrafficLight.Pattern Pattern(int aCount, int bCount, TrafficLight.LColor aColor, TrafficLight.LColor bColor, float time)
    {
        var colors = new List<TrafficLight.LColor>();
        for (int i = 0; i < aCount; i++)
            colors.Add(aColor);
        for (int i = 0; i < bCount; i++)
            colors.Add(bColor);
        return new TrafficLight.Pattern(colors, time);
    }

    /// <summary>
    /// The road whose centre segment lies nearest; xz holds world x and z.
    /// </summary>
    public Road GetNearestRoad(Vector2 xz)
    {
        Road nearest = null;
        float nearestDist = float.MaxValue;
        foreach (var r in Roads)
        {
            float dist = Vector3.Distance(NearestOnRoad(r, xz), new Vector3(xz.x, 0, xz.y));
            if (dist < nearestDist)
            {
                nearestDist = dist;
                nearest = r;
            }
        }
        return nearest;
    }

    static Vector3 NearestOnRoad(Road road, Vector2 xz)
    {
        var p = new Vector3(xz.x, road.StartPos.y, xz.y);
        float along = Mathf.Clamp(Vector3.Dot(p - road.StartPos, road.Direction), 0, Vector3.Distance(road.StartPos, road.EndPos));
        return road.StartPos + road.Direction * along;
    }

    /// <summary>
    /// The middle of the road's sidewalk on xz's side, level with the point nearest xz on the
    /// road's centre line, at ground height.
    /// </summary>
    public static Vector3 GetNearestSidewalkPoint(Road road, Vector2 xz)
    {
        var centre = NearestOnRoad(road, xz);
        float side = Vector3.Dot(new Vector3(xz.x, centre.y, xz.y) - centre, road.PerpDirection) < 0 ? -1 : 1;
        var point = centre + road.PerpDirection * side * (road.Lanes.Count * Road.LaneWidth * 0.5f + Sidewalk.SidewalkWidth * 0.5f);
        point.y = Bicycle.GroundHeight(point);
        return point;
    }

    /// <summary>
    /// A bounded number of random tries for a lane and a position on it, in metres, between minDist
    /// and maxDist from the rider and free for a vehicle of that length.
    /// </summary>
    public bool GetPositionNearPlayer(float minDist, float maxDist, float length, bool parked, out Lane lane, out float pos)
    {
        var player = Bicycle.instance.transform.position;
        for (int i = 0; i < 20; i++)
        {
            var road = Roads[Random.Range(0, Roads.Count)];
            var lanes = parked ? road.ParkingLanes : road.DrivingLanes;
            if (lanes.Count == 0)
                continue;

            lane = lanes[Random.Range(0, lanes.Count)];
            pos = Random.Range(0f, lane.Length);
            float dist = Vector3.Distance(lane.PointOnLane(pos, 0), player);
            if (dist >= minDist && dist <= maxDist && lane.PositionFree(pos / lane.Length, length))
                return true;
        }

        lane = null;
        pos = 0;
        return false;
    }

    /// <summary>
    /// A light-controlled junction: InRoad and CrossInRoad lead in, CrossOutRoad is InRoad's turn.
    /// </summary>
    public class Intersection
    {
        public Road InRoad;
        public Road CrossInRoad;
        public Road CrossOutRoad;
        public TrafficLight TrafficLight;
        public List<Vehicle> Vehicles = new List<Vehicle>();

        public void EnterIntersection(Vehicle vehicle)
        {
            if (!Vehicles.Contains(vehicle))
                Vehicles.Add(vehicle);
        }

        public void LeaveIntersection(Vehicle vehicle)
        {
            Vehicles.Remove(vehicle);
        }
    }
}
