/*
 * Models a straight road segment as a start point, an end point and an ordered list of lanes.
 * Direction, perpendicular and compass bound are worked out from the two points on every read.
 * AddLane registers each lane, giving it its index and a back-reference to the road. The driving
 * and parking subsets are filtered lazily and then cached. RoadGap builds a follow-on road with
 * the same lane count, further along the same direction after a gap.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class Road
{
    public enum RoadDirection
    {
        South,
        North,
        West,
        East,
        Unknown
    }
    public Vector3 StartPos;
    public Vector3 EndPos;
    public List<Lane> Lanes = new List<Lane>();
    public bool EndBlocked;
    public string Name;

    /// <summary>
    /// Filled on first access and never rebuilt, so read DrivingLanes, ParkingLanes, LeftMost or
    /// RightMost only after all lanes are added and their parking flags are set.
    /// </summary>
    private List<Lane> drivingLanes,parkingLanes;

    public const float LaneWidth = 3.5f;

    public Road(Vector3 startPos, Vector3 direction, float length, int laneCount)
    {
        this.StartPos = startPos;
        this.EndPos = startPos + direction * length;

        for (int i = 0; i < laneCount; i++)
        {
            var l = new Lane();
            AddLane(l);
        }
    }

    public Road(Vector3 startPos, Vector3 endPos, int laneCount)
    {
        this.StartPos = startPos;
        this.EndPos = endPos;

        for (int i = 0; i < laneCount; i++)
        {
            var l = new Lane();
            AddLane(l);
        }
    }

    /// <summary>
    /// Unity's Vector3 equality allows only a tiny tolerance, so only roads laid along a world axis
    /// get a compass bound (+X East, +Z North); any diagonal road reports Unknown.
    /// </summary>
    public RoadDirection Bound
    {
        get
        {
            if (Direction == Vector3.right)
                return RoadDirection.East;
            if (Direction == Vector3.left)
                return RoadDirection.West;

            if (Direction == Vector3.forward)
                return RoadDirection.North;
            if (Direction == Vector3.back)
                return RoadDirection.South;

            return RoadDirection.Unknown;
        }
    }

    /// <summary>
    /// Index 0 of the driving lanes; throws if the road has no driving lanes.
    /// </summary>
    public Lane LeftMost
    {
        get
        {
            return DrivingLanes[0];
        }
    }

    public Lane RightMost
    {
        get
        {
            return DrivingLanes[DrivingLanes.Count - 1];
        }
    }
    public List<Lane> DrivingLanes
    {
        get
        {
            if (drivingLanes == null)
            {
                drivingLanes = Lanes.Where((x) => { return !x.IsParkingLane; }).ToList();
            }

            return drivingLanes;
        }
    }

    public List<Lane> ParkingLanes
    {
        get
        {
            if (parkingLanes == null)
            {
                parkingLanes = Lanes.Where((x) => { return x.IsParkingLane; }).ToList();
            }

            return parkingLanes;
        }
    }
    /// <summary>
    /// Rotates the direction a quarter turn about Y by swapping x and z and negating the new z. For
    /// a north-bound road, (0,0,1) becomes (1,0,0), so it points to the right-hand side when
    /// looking along the road.
    /// </summary>
    public Vector3 PerpDirection
    {
        get
        {
            Vector3 dir = (EndPos - StartPos).normalized;
            float temp = dir.x;
            dir.x = dir.z;
            dir.z = -temp;
            return dir;
        }
    }

    public Vector3 Direction
    {
        get
        {
            return (EndPos - StartPos).normalized;
        }
    }

    /// <summary>
    /// The gap and the new road both continue along the old direction. For example, a road ending
    /// at (100,0,0) heading east, with gap 10 and length 50, gives a new road from (110,0,0) to
    /// (160,0,0), with fresh lanes and no name.
    /// </summary>
    public static Road RoadGap(Road road, float roadLength, float gapSize)
    {
        var newStartPos = road.EndPos + road.Direction * gapSize;
        var newEndPos = newStartPos + road.Direction * roadLength;
        var newroad = new Road(newStartPos, newEndPos, road.Lanes.Count);
        return newroad;
    }

    /// <summary>
    /// The index is the count before adding, so lanes are numbered 0..n-1 in insertion order;
    /// Trajectory relies on adjacent indexes being neighbouring lanes.
    /// </summary>
    public void AddLane(Lane l)
    {
        l.LaneIndex = Lanes.Count;
        l.SetParentRoad(this);
        Lanes.Add(l);
    }
}
