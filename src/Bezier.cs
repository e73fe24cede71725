/*
 * Static helpers for cubic Bezier curves in 3D: point evaluation, approximate arc length, debug
 * drawing and a horizontal perpendicular.
 */
using UnityEngine;

public static class Bezier
{
    /// <summary>
    /// Builds the cubic as a blend of two quadratics over overlapping control points, which gives
    /// the standard cubic Bezier point for t in 0..1.
    /// </summary>
    public static Vector3 Cubic(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
    {
        return (1-t) * Quad(p0,p1,p2,t) + t * Quad(p1,p2,p3,t);
    }
    public static Vector3 Quad(Vector3 p0, Vector3 p1, Vector3 p2, float t)
    {
        return Mathf.Pow(1-t, 2) * p0 + 2 * (1 - t) * t * p1 + Mathf.Pow(t, 2) * p2;
    }
    /// <summary>
    /// Approximates length by summing the chord lengths of steps equal slices of t. With the
    /// default 100 slices, t advances 0.01 per chord.
    /// </summary>
    public static float CubicLength(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float steps = 100)
    {
        var unit = 1 / steps;
        float dist = 0;
        for (int i = 0; i < steps; i++)
        {
            dist += (Cubic(p0, p1, p2, p3, i * unit) - Cubic(p0, p1, p2, p3, (i + 1) * unit)).magnitude;
        }
        return dist;
    }
    public static void DebugCubic(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, int segments = 10)
    {
        var unit = 1 / (float)segments;
        for (int i = 0; i < segments; i++)
        {
            var t0 = Cubic(p0,p1,p2,p3,i * unit);
            var t1 = Cubic(p0,p1,p2,p3,(i + 1) * unit);
            Debug.DrawLine(t0,t1);
        }
    }
    /// <summary>
    /// Swaps x and z and negates the new z, which rotates the direction 90 degrees about the y
    /// axis. For example, (1,0,0) becomes (0,0,-1). The y component is kept and the length stays 1.
    /// </summary>
    public static Vector3 PerpendicularDirection(Vector3 dir)
    {
        var normalized = dir.normalized;
        var temp = normalized.x;
        normalized.x = normalized.z;
        normalized.z = -temp;
        return normalized;
    }
}
