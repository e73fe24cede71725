/*
 * Tracks where a vehicle is in the lane network and moves it forward. Current is the vehicle's
 * position on its own lane. While a lane change or an intersection crossing is under way, Next
 * holds the target lane position and laneChangeMap holds the Bezier curve the vehicle actually
 * follows. MoveForward advances both positions and the curve. HandleRoadChange then picks an
 * outgoing connection at the lane end, HandleLaneChangeSameRoad may start a move into a
 * neighbouring lane, and EndLaneChange swaps Next into Current once the curve is done. Entering an
 * intersection happens with a curve's start and leaving with its end or cancellation; teleports
 * move Current directly.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

[Serializable]
public class Trajectory
{
    /// <summary>
    /// Current stays in its lane's VehiclePositions until EndLaneChange or a teleport removes it,
    /// so during a curve the vehicle is listed on its old lane as well.
    /// </summary>
    public LanePosition Current;
    public LanePosition Next;

    public bool isChangingLanes;

    /// <summary>
    /// Position on Next's lane that Current is set to when the curve finishes.
    /// </summary>
    private float laneChangeTarget;
    public bool laneChangeIsSameRoad;
    /// <summary>
    /// Intersection entered when the current curve started; LeaveIntersection is called on it when
    /// the curve ends or is cancelled.
    /// </summary>
    private World.Intersection enteredIntersection;

    public BezierMap laneChangeMap = new BezierMap();
    /// <summary>
    /// Cars get a random sideways offset within ±0.6 so they do not all drive on the lane centre;
    /// other vehicle types stay centred.
    /// </summary>
    public Trajectory(Vehicle vehicle, Lane lane, float relativePos)
    {
        Current = new LanePosition(vehicle, lane, relativePos);

        if (vehicle.VehicleType == VehicleType.Car)
            Current.LanePositionOffset = UnityEngine.Random.Range(-0.6f, 0.6f);
        else
            Current.LanePositionOffset = 0;
    }

    /// <summary>
    /// During a curve the position comes from the Bezier map rather than the lane, and each read
    /// also draws the curve in red for debugging.
    /// </summary>
    public Vector3 CurrentCoords
    {
        get
        {
            if (isChangingLanes)
            {
                laneChangeMap.DebugDraw(Color.red);
                return laneChangeMap.CurrentPos();
            }

            return Current.Lane.PointOnLane(Current.PositionOnLane, Current.LanePositionOffset);
        }
    }

    public Vector3 Direction
    {
        get
        {
            if (isChangingLanes)
            {
                return laneChangeMap.CurrentDir();
            }
            return Current.Lane.Direction;
        }
    }

    /// <summary>
    /// PositionOnLane is the vehicle's centre, so this is the distance from the front bumper to the
    /// lane end. Example: lane 100, vehicle 4, position 90 gives 8.
    /// </summary>
    public float DistanceToLaneEnd()
    {
        return Current.Lane.Length - (Current.Vehicle.Length * 0.5f) - Current.PositionOnLane;
    }

    /// <summary>
    /// Same formula for any lane and position, still using this vehicle's length;
    /// Vehicle.GetAcceleration uses it to find the stop distance.
    /// </summary>
    public float DistanceToLaneEnd(Lane lane, float positionOnLane)
    {
        return lane.Length - (Current.Vehicle.Length * 0.5f) - positionOnLane;
    }

    public static List<LaneConnection> GetLaneConnections(Lane l)
    {
        return l.ActiveConnections;
    }

    /// <summary>
    /// Negative distances are clamped to 0, so a vehicle never rolls back. Order matters: both
    /// positions advance first, then the road-end check may start a curve. Because of that, the
    /// same-road lane change is tried only if no curve is running, and the end check sees a curve
    /// started this step.
    /// </summary>
    public void MoveForward(float distanceToMove)
    {
        distanceToMove = Mathf.Max(0, distanceToMove);


        Current.PositionOnLane += distanceToMove;
        // Next advances by the same distance, so it keeps pace with progress along the curve.
        if (Next != null)
            Next.PositionOnLane += distanceToMove;

        if (isChangingLanes)
        {
            laneChangeMap.MoveForward(distanceToMove);
        }

        HandleRoadChange();
        HandleLaneChangeSameRoad();

        if (isChangingLanes)
        {
            if (laneChangeMap.ReachedEnd)
            {
                EndLaneChange();
            }
        }

    }

    private void HandleRoadChange()
    {
        if (!isChangingLanes)
        {
            //change to next lane when road has ended
            if (DistanceToLaneEnd() <= 0)
            {
                var allPossibleConnections = GetLaneConnections(Current.Lane);
                if (allPossibleConnections.Count > 0)
                {
                    LaneConnection newConnection;
                    // With exactly two options, the one whose road changes compass bound (a turn)
                    // is taken with probability 0.8. Example: connection 0 goes North to East and
                    // connection 1 goes North to North, so connection 0 is chosen 80% of the time.
                    // If both change, connection 0 is favoured; if neither changes, the choice is
                    // uniform.
                    if (allPossibleConnections.Count == 2)
                    {

                        //dirty code

                        bool road0changes = allPossibleConnections[0].StartLane.Road.Bound != allPossibleConnections[0].EndLane.Road.Bound;
                        bool road1changes = allPossibleConnections[1].StartLane.Road.Bound != allPossibleConnections[1].EndLane.Road.Bound;

                        float turnChance = 0.8f;

                        if (road0changes)
                            newConnection = (UnityEngine.Random.value < turnChance) ? allPossibleConnections[0] : allPossibleConnections[1];
                        else if (road1changes)
                            newConnection = (UnityEngine.Random.value < turnChance) ? allPossibleConnections[1] : allPossibleConnections[0];
                        else
                            newConnection = allPossibleConnections[UnityEngine.Random.Range(0, allPossibleConnections.Count)];
                    }
                    else
                        newConnection = allPossibleConnections[UnityEngine.Random.Range(0, allPossibleConnections.Count)];

                    // Teleport connections jump straight onto the end lane, with no curve and no
                    // intersection entry.
                    if (newConnection.IsTeleport)
                    {
                        TeleportConnect(newConnection);
                    }
                    else
                    {
                        //entering intersection
                        var light = newConnection.CorrespondingLight;
                        // Only connections whose light belongs to an intersection register the
                        // vehicle there; otherwise no intersection is recorded for this curve.
                        enteredIntersection = null;
                        if (light != null)
                        {
                            var intersection = light.CorrespondingIntersection;
                            if (intersection != null)
                            {
                                intersection.EnterIntersection(Current.Vehicle);
                                enteredIntersection = intersection;
                            }
                        }

                        // With absolutePos 0 and isSameRoad false, the curve ends at the start of
                        // the connection's end lane.
                        StartLaneChange(newConnection.EndLane, 0, false);
                    }

                }
            }
        }
    }

    private void HandleLaneChangeSameRoad()
    {

        //lane change chance
        if (!isChangingLanes)
        {
            // A lane change is tried only while moving and with more than five vehicle lengths
            // left, e.g. more than 20 m for a 4 m vehicle.
            if (!Current.Vehicle.Stopped)
            {
                if (DistanceToLaneEnd() > Current.Vehicle.Length * 5)
                {
                    var curRoad = Current.Lane.Road;
                    var allLanes = curRoad.Lanes;

                    //to check neighbour lanes
                    for (int i = -1; i <= 1; i++)
                    {
                        //skip current line
                        if (i == 0)
                            continue;

                        //lane index out of road bounds
                        int lookFor = Current.Lane.LaneIndex - i;
                        if (lookFor < 0 || lookFor >= Current.Lane.Road.Lanes.Count)
                            continue;

                        var neighbourLane = allLanes[lookFor];

                        if (neighbourLane.IsParkingLane)
                            continue;

                        // Estimates the acceleration this vehicle would have on the neighbour lane
                        // from two lengths behind its position, and switches only if that beats
                        // its present acceleration by more than 4.
                        float neighbourLaneAcceleration = Current.Vehicle.GetAcceleration(neighbourLane, Current.PositionOnLane - Current.Vehicle.Length * 2);

                        // The curve would end five vehicle lengths ahead on the neighbour lane.
                        float switchLaneFuturePosition = Current.PositionOnLane + Current.Vehicle.Length * 5;
                        float diffAccel = neighbourLaneAcceleration - Current.Vehicle.Acceleration;
                        if (diffAccel > 4f)
                        {
                            //check if switching lanes is possible

                            //get the future car
                            var nextVehicle = neighbourLane.GetPrevious(switchLaneFuturePosition, Current.Vehicle);
                            // The code treats the vehicle found here as the one that would follow:
                            // the gap runs from its front end to this vehicle's rear at the target
                            // point.
                            if (nextVehicle != null)
                            {
                                //check if it will cut into a left turn
                                bool nextVehicleIsTurningInMyLane = nextVehicle.Vehicle.Trajectory.Next != null && nextVehicle.Vehicle.Trajectory.Next.Lane == Current.Lane;
                                // Skips the change if that vehicle is itself heading into this
                                // vehicle's lane through its own Next.
                                if (!nextVehicleIsTurningInMyLane)
                                {
                                    //check if the switch would cause an emergency situation
                                    float realStart = switchLaneFuturePosition - (Current.Vehicle.Length * 0.5f);
                                    float otherEnd = nextVehicle.PositionOnLane + nextVehicle.Vehicle.Length * 0.5f;

                                    float distToOtherCar = realStart - otherEnd;

                                    float otherAcceler = nextVehicle.Vehicle.Acceleration;
                                    // Recomputes the other vehicle's acceleration with the new gap
                                    // and this vehicle's speed as its leader. The change goes
                                    // ahead only if the extra braking stays within its
                                    // MaxSafeDeacceleration. Example: current acceleration 0, new
                                    // -5, safety 6, so -5 > -6 and the change is allowed.
                                    float realAcceler = nextVehicle.Vehicle.MyModel.CalculateAcceleration(distToOtherCar, nextVehicle.Vehicle.Velocity, this.Current.Vehicle.Velocity);

                                    float diffAcceleration = realAcceler - otherAcceler;
                                    var safety = nextVehicle.Vehicle.MaxSafeDeacceleration;
                                    if (diffAcceleration > (-safety))
                                    {
                                        //now only check for dest lane emptyness
                                        StartLaneChange(neighbourLane, switchLaneFuturePosition, true);

                                        break;
                                    }
                                }
                            }
                            else
                            {
                                // No vehicle found in the neighbour lane, so nothing can be cut
                                // off and the change starts at once.
                                StartLaneChange(neighbourLane, switchLaneFuturePosition, true);

                                break;
                            }
                        }

                    }
                }
            }
        }
    }

    /// <summary>
    /// Cancels any curve first, so Next is removed from its lane and any intersection is left.
    /// Current then moves to the new lane's list, and Teleported lets listeners snap their visuals.
    /// </summary>
    public void TeleportToPosition(Lane newLane, float newPos)
    {
        CancelLaneChange();

        Current.Lane.VehiclePositions.Remove(Current);
        Current.Lane = newLane;
        Current.PositionOnLane = newPos;
        Current.Lane.AddLanePosition(Current);

        if (Teleported != null) Teleported();
    }

    public event Action Teleported;
    /// <summary>
    /// Places the vehicle between 20 m before the end lane's start and its start. Teleported is not
    /// raised here, and the call comes only from HandleRoadChange when no curve is running.
    /// </summary>
    private void TeleportConnect(LaneConnection connection)
    {
        Current.Lane.VehiclePositions.Remove(Current);
        Current.Lane = connection.EndLane;
        Current.PositionOnLane = UnityEngine.Random.Range(-20, 0f);
        Current.Lane.AddLanePosition(Current);

    }

    /// <summary>
    /// Does nothing when no curve is running.
    /// </summary>
    public void CancelLaneChange()
    {
        if (isChangingLanes)
        {
            Debug.Log("Cancelled lane change");
            isChangingLanes = false;
            Next.Lane.VehiclePositions.Remove(Next);
            Next = null;
            if (enteredIntersection != null)
                enteredIntersection.LeaveIntersection(Current.Vehicle);
            enteredIntersection = null;
        }
    }

    /// <summary>
    /// Throws if a curve is already running; both callers check isChangingLanes first. The curve's
    /// inner control points sit half the straight-line distance along each lane's direction, so the
    /// path leaves and joins the lanes tangentially; both branches build it the same way.
    /// </summary>
    private void StartLaneChange(Lane lane, float absolutePos, bool isSameRoad)
    {
        if (isChangingLanes)
        {
            throw new Exception("Already changing lanes");
        }

        isChangingLanes = true;
        laneChangeIsSameRoad = isSameRoad;

        laneChangeTarget = absolutePos;
        Next = new LanePosition(Current.Vehicle, lane, 0);

        if (Current.Vehicle.VehicleType == VehicleType.Car)
            Next.LanePositionOffset = UnityEngine.Random.Range(-0.4f, 0.4f);
        else
            Next.LanePositionOffset = 0;

        var curPos = Current.Lane.PointOnLane(Current.PositionOnLane, Current.LanePositionOffset);
        var targetPos = Next.Lane.PointOnLane(absolutePos, Next.LanePositionOffset);

        float distance = (targetPos - curPos).magnitude;
        Vector3 dir1 = Vector3.zero, dir2 = Vector3.zero;

        if (isSameRoad)
        {
            dir1 = curPos + Current.Lane.Direction * distance * 0.5f;
            dir2 = targetPos - Next.Lane.Direction * distance * 0.5f;
        }
        else
        {
            dir1 = curPos + Current.Lane.Direction * distance * 0.5f;
            dir2 = targetPos - Next.Lane.Direction * distance * 0.5f;
        }


        laneChangeMap.Init(curPos, dir1, dir2, targetPos);

        // On the same road, Next follows Current's position. Otherwise Next starts at the target
        // minus the curve length, so it reaches the target just as the curve ends. Example: target
        // 0 with a 15 m curve starts Next at -15.
        if (isSameRoad)
        {
            Next.PositionOnLane = Current.PositionOnLane;
        }
        else
        {
            Next.PositionOnLane = (absolutePos - laneChangeMap.TotalLength);
        }
    }

    /// <summary>
    /// Throws if no curve is running. Removes Current from its old lane and makes the Next object
    /// the new Current. Its position is then forced to laneChangeTarget; for same-road changes this
    /// is the point five lengths ahead rather than the value Next had been tracking.
    /// </summary>
    private void EndLaneChange()
    {
        if (!isChangingLanes)
        {
            throw new Exception("Wasn't changing lanes yet..");
        }

        isChangingLanes = false;

        if (enteredIntersection != null)
            enteredIntersection.LeaveIntersection(Current.Vehicle);
        enteredIntersection = null;


        Current.Lane.VehiclePositions.Remove(Current);
        Current = Next;
        Current.LanePositionOffset = Next.LanePositionOffset;
        Current.PositionOnLane = laneChangeTarget;
        Next = null;
    }


    /// <summary>
    /// Gap from this vehicle's front at pos to the rear of the next vehicle. Example: pos 50, own
    /// length 4, next at 62 with length 4 gives 60 - 52 = 8. With no next vehicle, otherVehicle is
    /// null and the gap is 10000.
    /// </summary>
    public static float GetNextCarDistance(Lane l, float pos, Vehicle skipVehicle, out Vehicle otherVehicle)
    {
        var next = l.GetNext(pos, skipVehicle);
        if (next != null)
        {
            var otherStart = next.PositionOnLane - next.Vehicle.Length * 0.5f;
            var realEnd = (pos + skipVehicle.Length * 0.5f);

            otherVehicle = next.Vehicle;
            var dist = otherStart - realEnd;
            return dist;
        }

        otherVehicle = null;
        return 10000;
    }
}
