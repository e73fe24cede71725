/*
 * Tags the first two child objects "sidewalk" when it wakes.
 */
using UnityEngine;

public class Sidewalk : MonoBehaviour
{
    public float MinT = 0f, MaxT = 0f;
    public const float SidewalkWidth = 8;

    void Awake()
    {
        transform.GetChild(0).tag = "sidewalk";
        transform.GetChild(1).tag = "sidewalk";
    }
}
