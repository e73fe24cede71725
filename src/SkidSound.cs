/*
 * Fades the skid audio toward a volume proportional to bicycle speed while skidding, and toward
 * silence otherwise.
 */
using UnityEngine;

public class SkidSound : MonoBehaviour
{
    private AudioSource audioSource;
    public float MaxVolume = 0.1f;
    public float VeloDependence = 0.02f;
    public float LerpSpeed = 5f;

    void Awake()
    {
        audioSource = GetComponent<AudioSource>();
        audioSource.volume = 0f;
    }

    void Update()
    {
        float targetVol = 0f;
        if (Bicycle.instance.IsSkidding)
        {
            targetVol = VeloDependence * Bicycle.instance.Velocity.magnitude * MaxVolume;
        }

        // For example, speed 10 targets 0.02, and at 60 fps a LerpSpeed of 5 closes about 8% of
        // the gap each frame.
        audioSource.volume = Mathf.Lerp(audioSource.volume, targetVol, LerpSpeed * Time.deltaTime);
    }
}
