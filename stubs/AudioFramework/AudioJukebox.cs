// Stand-in for the audio framework's AudioJukebox (the music/ambience player): keeps its current AudioEvent, set and stopped through Messenger messages; no sound is output.
using UnityEngine;

public class AudioJukebox : MonoBehaviour
{
    public AudioEvent m_CurrentAudioEvent;

    bool _playing;

    /// <summary>Messenger message: the new event replaces (and destroys) the previous one and starts.</summary>
    void SetAudioJukeboxAudioEvent(AudioEvent audioEvent)
    {
        if (m_CurrentAudioEvent != null && m_CurrentAudioEvent != audioEvent)
            Destroy(m_CurrentAudioEvent.gameObject);
        m_CurrentAudioEvent = audioEvent;
        _playing = audioEvent != null;
    }

    /// <summary>Messenger message: stops playback; the current event stays referenced.</summary>
    void StopCurrentJukeboxAudio() => _playing = false;
}
