/*
 * Sets the loudness of a whoosh sound on the attached AudioSource, scaled by the bicycle's speed.
 * Each frame it casts a ray from the parent's position to this object's position and keeps the
 * nearest hit on a vehicle, prop or building. A nearer hit makes the sound louder. The volume
 * eases toward that target, faster going up than down, and drops to zero while the bicycle was
 * hit.
 */
using UnityEngine;

public class WooshSound : MonoBehaviour
{
    AudioSource audioSource;

    public float MaxVolume = 1.0F;
    public float DistanceFactor = 4.0F;
    public float BikeSpeedFactor = 0.03F;
    public float VelocityRestVolume = 0.005F;

    public float LerpUp = 15;
    public float LerpDown = 5;

    /// <summary>
    /// Reused buffer: at most 20 hits per frame are seen, and their order isn't sorted, so the loop
    /// finds the nearest itself.
    /// </summary>
    RaycastHit[] hits = new RaycastHit[20];

    void Awake()
    {
        audioSource = GetComponent<AudioSource>();
    }

    void Update()
    {
        Vector3 source = transform.parent.position;
        Vector3 dest = transform.position;
        Vector3 delta = dest - source;

        int num = Physics.RaycastNonAlloc(source, delta.normalized, hits, delta.magnitude);

        RaycastHit? closestObj = null;
        // don't use LINQ here, don't want tons of allocations
        for (int i = 0; i < num; i++)
        {
            RaycastHit hit = hits[i];
            if ((hit.collider.GetComponent<VehicleObject>() != null ||
                hit.collider.GetComponent<Prop>() != null ||
                hit.collider.GetComponent<Building>() != null) &&
                (closestObj == null || hit.distance < closestObj.Value.distance))
            {
                closestObj = hit;
            }
        }

        float speed = Bicycle.instance.Velocity.magnitude;
        // This base applies even with no hit: speed 10 gives 0.05.
        float targetVolume = VelocityRestVolume * speed;

        if (closestObj != null)
        {
            // The ratio is clamped to 0..1, so any hit within DistanceFactor gives 1. With
            // DistanceFactor 4, distance 2 gives 1 and a multiplier of 4, while distance 8 gives
            // 0.5 and a multiplier of 2.
            float cappedDist = Mathf.Clamp01(DistanceFactor / closestObj.Value.distance);
            // With speed 10 and the defaults, a hit at distance 2 adds 10 * 0.03 * 1 * 4 = 1.2.
            targetVolume += speed * BikeSpeedFactor * MaxVolume * (DistanceFactor * cappedDist);
        }

        if (Bicycle.instance.WasHit)
        {
            targetVolume = 0;
        }

        // At 60 fps, rising closes 1/60 * 15 = 0.25 of the gap per frame, and falling about 0.083.
        if (targetVolume > audioSource.volume)
        {
            audioSource.volume = Mathf.Lerp(audioSource.volume, targetVolume, Time.deltaTime * LerpUp);
        }
        else
        {
            audioSource.volume = Mathf.Lerp(audioSource.volume, targetVolume, Time.deltaTime * LerpDown);
        }
    }

    void OnDrawGizmos()
    {
        if (transform.parent != null)
        {
            // Shows in the editor the segment that Update casts along.
            Gizmos.DrawLine(transform.position, transform.parent.position);
        }
    }
}
