// Stand-in for the audio framework's AudioEvent (a sound definition component: clips and volume); no sound is output.
using UnityEngine;

public class AudioEvent : MonoBehaviour
{
    // blank art: one blank clip, named apart from every other event's clip as each sound asset's own clip is
    public AudioClip[] m_AudioClips = { new AudioClip { name = "blank clip " + ++_blankClips } };
    static int _blankClips;
    public float m_VolumeDB;
    public bool destroyClipsOnDelete;

    /// <summary>Linear volume computed from m_VolumeDB by RefreshAudioVolume.</summary>
    float _volume = 1f;

    public void RefreshAudioVolume() => _volume = Mathf.Pow(10f, m_VolumeDB / 20f);

    /// <summary>The longest clip's length in seconds (0 when there is none).</summary>
    internal float Length
    {
        get
        {
            float length = 0f;
            if (m_AudioClips != null)
                foreach (AudioClip clip in m_AudioClips)
                    if (clip != null && clip.length > length)
                        length = clip.length;
            return length;
        }
    }

    void OnDestroy()
    {
        if (!destroyClipsOnDelete || m_AudioClips == null)
            return;
        foreach (AudioClip clip in m_AudioClips)
            if (clip != null)
                Destroy(clip);
    }
}
