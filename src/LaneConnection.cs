/// <summary>
/// A way from the end of one lane to the start of another; a traffic light sets its state.
/// </summary>
public class LaneConnection
{
    public enum ConnectionState
    {
        DontStop,
        AlwaysStop,
        StopIfAllowed
    }

    public Lane StartLane;
    public Lane EndLane;
    public ConnectionState CurrentState = ConnectionState.DontStop;
    public TrafficLight CorrespondingLight;
    public bool IsTeleport;

    public LaneConnection(Lane startLane, Lane endLane)
    {
        StartLane = startLane;
        EndLane = endLane;
    }
}
