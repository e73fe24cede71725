/*
 * Cycles a fixed group of lane connections through timed patterns of green, orange and red. Each
 * Pattern holds one colour per connection, in the same order as Connections. SetToPattern turns
 * those colours into each connection's ConnectionState and has the start lane refresh its active
 * connections. Update advances a timer scaled by LightTimeScale and steps to the next pattern,
 * wrapping to the first, once the current pattern's time is used up. It also draws a debug line
 * per connection, coloured by its state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class TrafficLight
{
    public List<Pattern> Patterns = new List<Pattern>();

    public List<LaneConnection> Connections;
    public World.Intersection CorrespondingIntersection;

    /// <summary>
    /// Time spent in the current pattern; the overshoot is carried over when the pattern changes.
    /// </summary>
    public float Timer;
    private int curPatternIndex;

    public float LightTimeScale = 1f;

    public string LightId = string.Empty;

    /// <summary>
    /// Sets the back-reference on every connection, so vehicles crossing one can reach this light
    /// and its intersection.
    /// </summary>
    public TrafficLight(List<LaneConnection> connections)
    {
        Connections = connections;
        foreach (var c in connections)
        {
            c.CorrespondingLight = this;
        }
    }

    public int CurPatternIndex
    {
        get
        {
            return curPatternIndex;
        }
    }

    public void Update(float deltaTime)
    {
        if (Patterns.Count == 0)
        {
            return;
        }
        // Magenta when the start road's end is blocked, red for AlwaysStop, orange for
        // StopIfAllowed, green otherwise; the lines show only in the Unity editor.
        foreach (var c in Connections)
        {
            var color = Color.green;
            if (c.StartLane.Road.EndBlocked)
            {
                color = new Color(1, 0, 1);
            }
            else
            {
                if (c.CurrentState == LaneConnection.ConnectionState.AlwaysStop)
                    color = Color.red;
                else if (c.CurrentState == LaneConnection.ConnectionState.StopIfAllowed)
                    color = new Color(1, .5f, 0);
            }
            Debug.DrawLine(c.StartLane.EndPos, c.EndLane.StartPos, color);
        }

        //handle traffic light pattern timer
        Timer += deltaTime * LightTimeScale;
        // Subtracting keeps the remainder: with EnabledTime 10 and Timer 10.3, the next pattern
        // starts at 0.3. At most one pattern is advanced per call, even if deltaTime spans
        // several.
        if (Timer >= Patterns[curPatternIndex].EnabledTime)
        {
            Timer -= Patterns[curPatternIndex].EnabledTime;
            GoToNextPattern();
        }
    }

    public void GoToNextPattern()
    {
        curPatternIndex += 1;
        if (curPatternIndex >= Patterns.Count)
        {
            curPatternIndex = 0;
        }

        SetToPattern(Patterns[curPatternIndex]);
    }

    /// <summary>
    /// The colour count must equal the connection count, otherwise this throws. The first pattern
    /// is applied at once, so connections have states before any Update runs, and curPatternIndex 0
    /// already points at it.
    /// </summary>
    public void AddPattern(Pattern pattern)
    {
        if (pattern.LightColors.Count != Connections.Count)
        {
            throw new Exception("dit gaat bad");
        }
        if (Patterns.Count == 0)
            SetToPattern(pattern);
        Patterns.Add(pattern);
    }

    public void AddPatternAllSame(LColor c, float time = 10f)
    {
        var cols = new List<LColor>();
        for (int i = 0; i < Connections.Count; i++)
        {
            cols.Add(c);
        }

        AddPattern(new Pattern(cols, time));
    }

    /// <summary>
    /// Green maps to DontStop, red to AlwaysStop and orange to StopIfAllowed. Each start lane then
    /// rebuilds its ActiveConnections, which is what Trajectory and Vehicle read.
    /// </summary>
    public void SetToPattern(Pattern pattern)
    {
        for (int i = 0; i < Connections.Count; i++)
        {
            var color = pattern.LightColors[i];
            if (color == LColor.Green)
            {
                Connections[i].CurrentState = LaneConnection.ConnectionState.DontStop;
            }
            if (color == LColor.Red)
            {
                Connections[i].CurrentState = LaneConnection.ConnectionState.AlwaysStop;
            }
            if (color == LColor.Orange)
            {
                Connections[i].CurrentState = LaneConnection.ConnectionState.StopIfAllowed;
            }

            Connections[i].StartLane.UpdateActiveConnections();
        }

    }
    public enum LColor
    {
        Green,
        Orange,
        Red
    }

    public class Pattern
    {
        public List<LColor> LightColors = new List<LColor>();
        public float EnabledTime;
        /// <summary>
        /// The colour list is kept by reference, so later edits to it change the pattern.
        /// </summary>
        public Pattern(List<LColor> colors, float enabledTime = 10f)
        {
            LightColors = colors;
            EnabledTime = enabledTime;
        }
    }
}
