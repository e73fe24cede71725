/*
 * Mirrors a Vehicle as a scene object. Each UpdateObject call copies the position, turns toward
 * the direction, sets engine volume, and picks indicator, brake and headlight materials from
 * TrafficSimulation.instance. The first call chooses a random body material, snaps the rotation
 * and subscribes to Teleported, so teleports snap the rotation instead of easing it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class VehicleObject : MonoBehaviour
{
    public List<Transform> Wheels;
    public Renderer MainRenderer;

    public List<Renderer> LeftIndicators;
    public List<Renderer> RightIndicators;

    public List<Renderer> BrakeLights;
    public List<Renderer> NormalLights;

    public Vehicle MatchingVehicle;

    private float indicatorTimer;

    public float CurPosOnLane;
    public float NextPosOnLane;

    bool init;

    AudioSource engineSource;
    private void Awake()
    {
        engineSource = GetComponent<AudioSource>();
        if (engineSource != null)
        {
            // Pitch is varied by ±10% per vehicle so engines do not sound identical.
            engineSource.pitch *= UnityEngine.Random.Range(0.9f, 1.1f);
        }
    }

    public void UpdateObject()
    {
        if (!init)
        {
            init = true;
            MainRenderer.material = TrafficSimulation.instance.VehicleMaterials[UnityEngine.Random.Range(0, TrafficSimulation.instance.VehicleMaterials.Count)];
            transform.rotation = Quaternion.LookRotation(MatchingVehicle.Direction);

            MatchingVehicle.Trajectory.Teleported += Trajectory_Teleported;
        }

        if (engineSource != null)
        {
            // The target volume is 0.8 × velocity, eased toward by 6·dt each frame. AudioSource
            // volume tops out at 1, so anything above 1.25 m/s sounds at full volume.
            float addV = MatchingVehicle.Velocity * 0.8f;
            engineSource.volume = Mathf.Lerp(engineSource.volume, addV, Time.deltaTime * 6f);
        }

        transform.position = MatchingVehicle.Position;
        var curDirQ = Quaternion.LookRotation(MatchingVehicle.Direction);
        // Turns at most 5 degrees per call, so heading changes are rate-limited per frame.
        transform.rotation = Quaternion.RotateTowards(transform.rotation, curDirQ, 5);

        //indicators
        var activeIndicator = MatchingVehicle.ActiveIndicator;
        if (activeIndicator == Vehicle.Indicator.None)
        {
            foreach (var ind in LeftIndicators)
            {
                ind.material = TrafficSimulation.instance.InactiveIndicatorMaterial;
            }

            foreach (var ind in RightIndicators)
            {
                ind.material = TrafficSimulation.instance.InactiveIndicatorMaterial;
            }

            indicatorTimer = 0;
        }
        else
        {
            // Advances 4 units per second, and the blink flips on floor parity: 0.25 s lit, then
            // 0.25 s dark. Resetting to 0 on None makes each new signal start lit.
            indicatorTimer += Time.deltaTime * 4;
        }

        List<Renderer> activeIndicatorList = null;
        List<Renderer> inactiveIndicatorList = null;
        if (activeIndicator == Vehicle.Indicator.Left)
        {
            activeIndicatorList = LeftIndicators;
            inactiveIndicatorList = RightIndicators;
        }
        else if (activeIndicator == Vehicle.Indicator.Right)
        {
            inactiveIndicatorList = LeftIndicators;
            activeIndicatorList = RightIndicators;
        }

        // The lists stay null when no indicator is active; both sides were already set inactive
        // above.
        if (activeIndicatorList != null)
        {
            foreach (var ind in activeIndicatorList)
            {
                ind.material = (Mathf.FloorToInt(indicatorTimer) % 2 == 0) ? TrafficSimulation.instance.ActiveIndicatorMaterial : TrafficSimulation.instance.InactiveIndicatorMaterial;
            }

            foreach (var ind in inactiveIndicatorList)
            {
                ind.material = TrafficSimulation.instance.InactiveIndicatorMaterial;
            }
        }

        //brake lights
        bool showBrakeLights = MatchingVehicle.Acceleration <= -1f && !MatchingVehicle.Stopped;

        foreach (var brake in BrakeLights)
        {
            brake.material = (showBrakeLights) ? TrafficSimulation.instance.ActiveBrakeMaterial : TrafficSimulation.instance.InactiveBrakeMaterial;
        }

        foreach (var nlight in NormalLights)
        {
            // Headlights stay on unless the vehicle is parked.
            nlight.material = !MatchingVehicle.Parked ? TrafficSimulation.instance.ActiveLightMaterial : TrafficSimulation.instance.InactiveLightMaterial;
        }
    }

    /// <summary>
    /// Snaps the rotation straight to the new direction after a teleport.
    /// </summary>
    void Trajectory_Teleported()
    {
        var curDirQ = Quaternion.LookRotation(MatchingVehicle.Direction);
        transform.rotation = curDirQ;
    }

    public void OnDrawGizmos()
    {
        if (MatchingVehicle != null)
        {

        }
    }
}
