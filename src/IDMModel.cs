using UnityEngine;

/// <summary>
/// The Intelligent Driver Model: the acceleration of a vehicle from its own speed, the gap to the
/// obstacle ahead and that obstacle's speed.
/// </summary>
public class IDMModel
{
    public float DesiredSpeed;
    public float TimeHeadway;
    public float MinimumDistance;
    public float MaxAcceleration;
    public float MaxDeacceleration;

    public IDMModel(float desiredSpeed, float timeHeadway, float minimumDistance, float maxAcceleration, float maxDeacceleration)
    {
        DesiredSpeed = desiredSpeed;
        TimeHeadway = timeHeadway;
        MinimumDistance = minimumDistance;
        MaxAcceleration = maxAcceleration;
        MaxDeacceleration = maxDeacceleration;
    }

    public float CalculateAcceleration(float distance, float velocity, float otherVelocity)
    {
        float desiredGap = MinimumDistance + Mathf.Max(0, velocity * TimeHeadway + velocity * (velocity - otherVelocity) / (2 * Mathf.Sqrt(MaxAcceleration * MaxDeacceleration)));
        // A gap of zero or less is treated as a tiny one, which asks for the hardest braking.
        float gap = Mathf.Max(distance, 0.01f);
        return MaxAcceleration * (1 - Mathf.Pow(velocity / DesiredSpeed, 4) - Mathf.Pow(desiredGap / gap, 2));
    }
}
