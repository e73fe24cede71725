/*
 * Samples a cubic Bezier into a fixed polyline and walks along it by distance, so movers travel at
 * even speed whatever the curve's parameterisation. Init must run before any other use.
 * MoveForward advances the cursor (curIndex, curDistance), and CurrentPos and CurrentDir read it.
 */
using UnityEngine;

public class BezierMap
{
    public float TotalLength;
    public float DistanceTravelled;
    public bool ReachedEnd => curIndex >= points.Length - 1;
    public float DistPercentage => DistanceTravelled / TotalLength;
    Vector3[] points;
    float[] lengths;
    /// <summary>
    /// Gives 40 points and 39 segments; lengths[i] is the length of the segment from points[i] to
    /// points[i+1], and the last entry stays unused.
    /// </summary>
    const int samples = 40;
    float curDistance;
    int curIndex;
    public BezierMap()
    {
        points = new Vector3[samples];
        lengths = new float[samples];
    }
    /// <summary>
    /// Resets the cursor and totals and refills the arrays allocated by the constructor, so one map
    /// can be reused for a new curve.
    /// </summary>
    public void Init(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3)
    {
        curIndex = 0;
        TotalLength = 0;
        DistanceTravelled = 0;
        curDistance = 0;
        // Spaces t evenly so that the first sample is exactly p0 and the last is exactly p3.
        var unit = 1.0f / (samples - 1);
        for (int i = 0; i < samples; i++)
        {
            points[i] = Bezier.Cubic(p0,p1,p2,p3,i * unit);
        }
        // calculate lengths
        for (int i = 0; i < samples - 1; i++)
        {
            var dist = (points[i+1] - points[i]).magnitude;
            TotalLength += dist;
            lengths[i] = dist;
        }
    }
    public Vector3 CurrentPos()
    {
        // Turns the distance into the current segment into a 0..1 fraction of that segment's
        // length.
        var lerp = curDistance / lengths[curIndex];
        return Vector3.Lerp(points[curIndex], points[curIndex + 1], lerp);
    }
    /// <summary>
    /// Returns an unnormalised direction: the offset between the same fraction on this segment and
    /// on the next one. On the last segment it instead looks 0.05 of a segment further along the
    /// same segment.
    /// </summary>
    public Vector3 CurrentDir()
    {
        var lerp = curDistance / lengths[curIndex];
        var t0 = Vector3.LerpUnclamped(points[curIndex], points[curIndex + 1], lerp);
        Vector3 t1;
        if(curIndex < points.Length - 2)
            t1 = Vector3.LerpUnclamped(points[curIndex + 1], points[curIndex + 2], lerp);
        else
            t1 = Vector3.LerpUnclamped(points[curIndex], points[curIndex + 1], lerp + 0.05f);

        return (t1 - t0);
    }
    public void DebugDraw(Color c)
    {
        for (int i = 0; i < points.Length - 1; i++)
        {
            Debug.DrawLine(points[i], points[i+1], c);
        }
    }
    public void MoveForward(float moveDist)
    {
        if (ReachedEnd) return;
        DistanceTravelled += moveDist;
        curDistance += moveDist;
        // Carries leftover distance into later segments. For example, with lengths[0] = 1,
        // curDistance = 0.7 and moveDist = 0.5, the total of 1.2 becomes curDistance 0.2 at
        // curIndex 1.
        while (curIndex < points.Length && curDistance >= lengths[curIndex])
        {
            curDistance -= lengths[curIndex];
            curIndex++;
        }
    }
}
