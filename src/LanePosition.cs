/// <summary>
/// A vehicle's place on a lane, in metres from the lane start; it registers itself on its lane.
/// </summary>
public class LanePosition
{
    public Vehicle Vehicle;
    public Lane Lane;
    public float PositionOnLane;
    public float LanePositionOffset;

    public LanePosition(Vehicle vehicle, Lane lane, float relativePos)
    {
        Vehicle = vehicle;
        Lane = lane;
        PositionOnLane = relativePos * lane.Length;
        lane.AddLanePosition(this);
    }
}
