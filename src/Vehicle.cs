/*
 * A simulated vehicle: its size, speed, acceleration and parking flags, with a Trajectory for its
 * place in the network. Each step UpdateAccelerations asks MyModel for an acceleration against the
 * vehicle ahead or the stop point at the lane end. UpdatePositions then integrates velocity and
 * distance and moves the trajectory. Vehicles far from the player's bicycle are moved to a lane
 * position that World supplies. ActiveIndicator works out the turn signal from the lane change in
 * progress.
 */
using System;
using UnityEngine;

[Serializable]
public class Vehicle
{
    public enum Indicator
    {
        Left, Right, None
    }

    public VehicleType VehicleType;
    public Trajectory Trajectory;

    public bool Stopped;
    public bool Parked;
    private bool isParking;

    public float UnparkTimer;
    public float ParkTimer;

    public float Velocity;
    public float Acceleration;

    public float Length = 4;
    public float Width = 1.8f;
    public float Height = 1.5f;

    public IDMModel MyModel = new IDMModel(18, 2.2f, 2, 4, 6);

    public bool CanUnpark = true; //cars that were randomly spawned aren't allowed to unpark
    public bool CanPark = true; //cars that were randomly spawned aren't allowed to park
    public float MaxSafeDeacceleration = 6f;

    public float ParkingOffset = .1f;

    /// <summary>
    /// Randomises width, height, parking offset and both timers. Both park permissions are turned
    /// off here, whatever the field initialisers say.
    /// </summary>
    public Vehicle(Lane startLane, float relativeStartPos = 0)
    {
        this.Trajectory = new Trajectory(this, startLane, relativeStartPos);
        Width = UnityEngine.Random.Range(1.7f, 1.9f);
        Height = UnityEngine.Random.Range(1.4f, 1.6f);

        CanUnpark = false;
        CanPark = false;
        isParking = false;

        ParkingOffset = UnityEngine.Random.Range(0.6f, 1f);

        UnparkTimer = UnityEngine.Random.Range(20, 50f);
        ParkTimer = UnityEngine.Random.Range(20, 50f);
    }

    public Vector3 Position
    {
        get
        {
            return Trajectory.CurrentCoords;
        }
    }

    public Vector3 Direction
    {
        get
        {
            return Trajectory.Direction;
        }
    }

    /// <summary>
    /// On the same road, moving to a higher lane index shows Right and anything else shows Left;
    /// between roads, the signal comes from the compass bounds.
    /// </summary>
    public Indicator ActiveIndicator
    {
        get
        {
            if (!Trajectory.isChangingLanes)
            {
                return Indicator.None;
            }
            else
            {
                //lane change on same road
                if (Trajectory.laneChangeIsSameRoad)
                {
                    if (Trajectory.Next.Lane.LaneIndex > Trajectory.Current.Lane.LaneIndex)
                        return Indicator.Right;
                    else
                        return Indicator.Left;
                }
                else
                {
                    return GetIndicator(Trajectory.Current.Lane.Road, Trajectory.Next.Lane.Road);
                }
            }
        }
    }

    /// <summary>
    /// Maps a change of bound to a turn side, e.g. North to East is Right and North to West is
    /// Left. The same bound gives None. A reversal such as North to South, or any Unknown bound
    /// that differs, reaches the throw.
    /// </summary>
    static Indicator GetIndicator(Road curRoad, Road nextRoad)
    {
        if (curRoad.Bound == nextRoad.Bound)
        {
            return Indicator.None;
        }

        if (curRoad.Bound == Road.RoadDirection.North)
        {
            if (nextRoad.Bound == Road.RoadDirection.East)
                return Indicator.Right;
            else if (nextRoad.Bound == Road.RoadDirection.West)
                return Indicator.Left;
        }
        else if (curRoad.Bound == Road.RoadDirection.South)
        {
            if (nextRoad.Bound == Road.RoadDirection.West)
                return Indicator.Right;
            else if (nextRoad.Bound == Road.RoadDirection.East)
                return Indicator.Left;
        }
        else if (curRoad.Bound == Road.RoadDirection.West)
        {
            if (nextRoad.Bound == Road.RoadDirection.North)
                return Indicator.Right;
            else if (nextRoad.Bound == Road.RoadDirection.South)
                return Indicator.Left;
        }
        else if (curRoad.Bound == Road.RoadDirection.East)
        {
            if (nextRoad.Bound == Road.RoadDirection.South)
                return Indicator.Right;
            else if (nextRoad.Bound == Road.RoadDirection.North)
                return Indicator.Left;

        }

        throw new Exception("???");
    }

    /// <summary>
    /// Values within 0.001 of zero snap to 0, and a Stopped vehicle may brake but never speed up.
    /// </summary>
    public void UpdateAccelerations(float dt)
    {
        Acceleration = GetAcceleration();

        if (Mathf.Abs(Acceleration) < 0.001f)
            Acceleration = 0;

        if (Stopped && Acceleration > 0)
        {
            Acceleration = 0;
        }
    }

    public void UpdatePositions(float deltaTime)
    {
        float distanceToMove = 0;

        // If velocity would drop below zero in this step, the vehicle stops exactly after its
        // braking distance v²/(2|a|). Example: v 2, a -8, dt 0.5 gives 2 - 4 < 0, so it moves 0.25
        // and ends at velocity 0. Otherwise it moves v·dt + ½·a·dt².
        if ((Velocity + Acceleration * deltaTime) < 0)
        {
            distanceToMove = -0.5f * Velocity * Velocity / Acceleration;
            Velocity = 0;
        }
        else
        {
            distanceToMove = Velocity * deltaTime + 0.5f * Acceleration * (deltaTime * deltaTime);
            Velocity += Acceleration * deltaTime;
        }


        Trajectory.MoveForward(distanceToMove);

        //teleport cars near player
        float teleportNearPlayerDistance = 140f;
        float outOfRangeDistance = 450f;
        // Only vehicles not on a curve and at least 450 m from the bicycle are moved. Parked ones
        // then get a sideways offset, negative on lane index 0 and positive otherwise.
        if (!Trajectory.isChangingLanes && Vector3.Distance(Position, Bicycle.instance.transform.position) >= outOfRangeDistance)
        {
            Lane outLane;
            float outPos;
            bool nearPlayer = World.instance.GetPositionNearPlayer(teleportNearPlayerDistance, outOfRangeDistance, Length, this.Parked, out outLane, out outPos);
            if (nearPlayer)
            {
                Trajectory.TeleportToPosition(outLane, outPos);
                if (Parked)
                {
                    if (outLane.LaneIndex == 0)
                        this.Trajectory.Current.LanePositionOffset = -ParkingOffset;
                    else
                        this.Trajectory.Current.LanePositionOffset = ParkingOffset;

                }
            }
        }
    }

    /// <summary>
    /// Picks one of three gaps. A vehicle ahead closer than the lane end is followed. Otherwise, if
    /// the vehicle must stop, it approaches the lane end as a standing obstacle. Otherwise it gets
    /// a 1000 m free road with a leader at its own speed. A stop distance of zero or less, meaning
    /// already past the end, becomes 1000.
    /// </summary>
    public float GetAcceleration(Lane l, float position)
    {
        //get next car distance
        Vehicle nextCar;
        float nextCarDist = Trajectory.GetNextCarDistance(l, position, this, out nextCar);

        //get stop if no permission to drive distance
        var curConnections = Trajectory.GetLaneConnections(l);
        bool stopIfNoPermission = false;

        float distToPermissionLoss = Trajectory.DistanceToLaneEnd(l, position);
        if (distToPermissionLoss <= 0)
            distToPermissionLoss = 1000;

        // A lane with no active connections ends, so the vehicle must stop at it.
        if (curConnections.Count == 0)
        {
            stopIfNoPermission = true;
        }
        else
        {
            // Only the first connection's state is checked. On orange, the vehicle stops if the
            // braking needed stays within MaxSafeDeacceleration. Example: current 0, estimate -4,
            // safety 6, so it stops; an estimate of -8 lets it continue.
            if (curConnections[0].CurrentState == LaneConnection.ConnectionState.AlwaysStop)
                stopIfNoPermission = true;
            else if (curConnections[0].CurrentState == LaneConnection.ConnectionState.StopIfAllowed)
            {
                float curAccel = Acceleration;
                float estimateAccel = MyModel.CalculateAcceleration(distToPermissionLoss, Velocity, 0);
                float accelDiff = estimateAccel - curAccel;
                if (accelDiff > -MaxSafeDeacceleration)
                    stopIfNoPermission = true;
            }
        }

        if (nextCar != null && nextCarDist < distToPermissionLoss)
        {

            return MyModel.CalculateAcceleration(nextCarDist, Velocity, nextCar.Velocity);
        }
        else if (stopIfNoPermission)
        {
            return MyModel.CalculateAcceleration(distToPermissionLoss, Velocity, 0);
        }
        else
        {
            return MyModel.CalculateAcceleration(1000, Velocity, Velocity);
        }
    }
    /// <summary>
    /// A Stopped vehicle brakes at 80% of the model's maximum deceleration. During a curve, Next's
    /// lane and position are used, so the vehicle reacts to traffic on the lane it is moving into.
    /// </summary>
    public float GetAcceleration()
    {
        if (Stopped)
        {
            return -MyModel.MaxDeacceleration * 0.8f;
        }

        LanePosition lanePos;
        if (Trajectory.Next == null)
            lanePos = Trajectory.Current;
        else
            lanePos = Trajectory.Next;



        return GetAcceleration(lanePos.Lane, lanePos.PositionOnLane);
    }
}


[Serializable]
public enum VehicleType
{
    Car, DeliveryTruck, Bus, Hatchback
}
