/*
 * Shows a traffic light's state on three lamp renderers. It first sets every lamp to its inactive
 * material from TrafficSimulation.instance, then gives only the lamp matching the colour its
 * active material. A colour that is not Red, Orange or Green leaves all three lamps dark.
 */
using UnityEngine;

public class ActualTrafficLight : MonoBehaviour
{
    public Renderer OrangeRend;
    public Renderer GreenRend;
    public Renderer RedRend;
    public void SetLight(TrafficLight.LColor color)
    {
        var instance = TrafficSimulation.instance;
        RedRend.material = instance.InactiveRed;
        OrangeRend.material = instance.InactiveOrange;
        GreenRend.material = instance.InactiveGreen;
        if (color == TrafficLight.LColor.Red) RedRend.material = instance.ActiveRed;
        else if (color == TrafficLight.LColor.Orange) OrangeRend.material = instance.ActiveOrange;
        else if (color == TrafficLight.LColor.Green) GreenRend.material = instance.ActiveGreen;
    }
}
