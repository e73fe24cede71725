/*
 * Fades in a breathing loop only after the bicycle has held a speed of at least 12 for five
 * seconds, then eases the volume toward speed times BikeSpeedFactor; a hit silences it at once.
 */
using UnityEngine;

public class BreathingLoop : MonoBehaviour
{
    AudioSource audioSource;
    public float BikeSpeedFactor = .03f;
    public float LerpSpeed = 4;
    float tempoTimer;

    void Awake()
    {
        audioSource = GetComponent<AudioSource>();
    }

    void Update()
    {
        if (Bicycle.instance.Velocity.magnitude >= 12)
        {
            tempoTimer += Time.deltaTime;
        }
        else
        {
            // Any dip below 12 restarts the five-second count, so the breathing fades back out.
            tempoTimer = 0;
        }

        var volume = 0f;
        if (tempoTimer >= 5)
        {
            volume = BikeSpeedFactor * Bicycle.instance.Velocity.magnitude;
        }

        if (Bicycle.instance.WasHit)
        {
            // Zeroing the source as well as the target cuts the sound at once instead of letting
            // it fade.
            audioSource.volume = volume = 0;
        }


        audioSource.volume = Mathf.Lerp(audioSource.volume, volume, Time.deltaTime * LerpSpeed);
    }
}
