// Stand-in for the audio framework's AudioMix/AudioCategory (the mixer and its volume categories): keeps the volumes; no sound is output.
using System;
using UnityEngine;

public class AudioMix : MonoBehaviour
{
    public AudioCategory[] AudioCategories = new AudioCategory[0];
}

[Serializable]
public class AudioCategory
{
    public float VolumeScalar = 1f;
    public float DuckMultiplier = 1f;

    public void SetVolumeScalar(float volume) => VolumeScalar = volume;

    /// <summary>Ducks the category to multiplier over time seconds (applied at once here).</summary>
    public void SetDuckMultiplier(float multiplier, float time) => DuckMultiplier = multiplier;
}
