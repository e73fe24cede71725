using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// One lane of a road, index 0 leftmost; it knows the vehicles on it and where it leads.
/// </summary>
public class Lane
{
    public int LaneIndex;
    public bool IsParkingLane;
    public Road Road;
    public List<LanePosition> VehiclePositions = new List<LanePosition>();
    public List<LaneConnection> Connections = new List<LaneConnection>();
    public List<LaneConnection> ActiveConnections = new List<LaneConnection>();

    public void SetParentRoad(Road road)
    {
        Road = road;
    }

    /// <summary>
    /// Read each time, since a road adds its lanes one at a time.
    /// </summary>
    Vector3 SideOffset
    {
        get
        {
            return Road.PerpDirection * ((LaneIndex + 0.5f) * Road.LaneWidth - Road.Lanes.Count * Road.LaneWidth * 0.5f);
        }
    }

    public Vector3 StartPos
    {
        get { return Road.StartPos + SideOffset; }
    }

    public Vector3 EndPos
    {
        get { return Road.EndPos + SideOffset; }
    }

    public Vector3 Direction
    {
        get { return Road.Direction; }
    }

    public float Length
    {
        get { return (EndPos - StartPos).magnitude; }
    }

    /// <summary>
    /// position metres along the lane and offset metres to its right (negative: left).
    /// </summary>
    public Vector3 PointOnLane(float position, float offset)
    {
        return StartPos + Direction * position + Road.PerpDirection * offset;
    }

    public Vector3 PointOnLaneT(float t)
    {
        return Vector3.LerpUnclamped(StartPos, EndPos, t);
    }

    public void AddLanePosition(LanePosition position)
    {
        VehiclePositions.Add(position);
    }

    /// <summary>
    /// The nearest position at or ahead of pos held by another vehicle, or null.
    /// </summary>
    public LanePosition GetNext(float pos, Vehicle skipVehicle)
    {
        LanePosition next = null;
        foreach (var p in VehiclePositions)
        {
            if (p.Vehicle != skipVehicle && p.PositionOnLane >= pos && (next == null || p.PositionOnLane < next.PositionOnLane))
                next = p;
        }
        return next;
    }

    /// <summary>
    /// The nearest position behind pos held by another vehicle, or null.
    /// </summary>
    public LanePosition GetPrevious(float pos, Vehicle skipVehicle)
    {
        LanePosition previous = null;
        foreach (var p in VehiclePositions)
        {
            if (p.Vehicle != skipVehicle && p.PositionOnLane < pos && (previous == null || p.PositionOnLane > previous.PositionOnLane))
                previous = p;
        }
        return previous;
    }

    /// <summary>
    /// True when no vehicle's body comes within distance of relativePos along the lane.
    /// </summary>
    public bool PositionFree(float relativePos, float distance)
    {
        float at = relativePos * Length;
        return VehiclePositions.All(p => Mathf.Abs(p.PositionOnLane - at) - p.Vehicle.Length * 0.5f >= distance);
    }

    public LaneConnection ConnectToLane(Lane other)
    {
        var connection = new LaneConnection(this, other);
        Connections.Add(connection);
        UpdateActiveConnections();
        return connection;
    }

    /// <summary>
    /// The connections not at AlwaysStop, or all of them when every one is, so a red light still
    /// reads as a stop; empty only at a dead end.
    /// </summary>
    public void UpdateActiveConnections()
    {
        var open = Connections.Where(c => c.CurrentState != LaneConnection.ConnectionState.AlwaysStop).ToList();
        ActiveConnections = open.Count > 0 ? open : new List<LaneConnection>(Connections);
    }
}
