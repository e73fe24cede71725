/*
 * Eases a looping audio source's volume each frame toward bicycle speed times BikeSpeedFactor, and
 * silences it at once while the bike is hit.
 */
using UnityEngine;

public class BikeWheelLoop : MonoBehaviour
{
    AudioSource audioSource;
    public float BikeSpeedFactor = .03f;
    public float LerpSpeed = 4;

    void Awake()
    {
        audioSource = GetComponent<AudioSource>();
    }
	
	void Update ()
    {
        var volume = BikeSpeedFactor * Bicycle.instance.Velocity.magnitude;
        if (Bicycle.instance.WasHit)
        {
            // Zeroes both the source and the target, so the lerp below stays at 0 instead of
            // fading out.
            audioSource.volume = volume = 0;
        }

        audioSource.volume = Mathf.Lerp(audioSource.volume, volume, Time.deltaTime * LerpSpeed);
    }
}
