// Stand-in for the audio framework's AudioEmitter (plays AudioEvents on its GameObject): no sound is output; an event counts as playing for its clips' length.
using UnityEngine;

public class AudioEmitter : MonoBehaviour
{
    public enum PlayMode { Interrupt, Breadcrumb }

    public PlayMode m_PlayMode;
    public AudioEvent m_AudioEvent;
    public bool usePan;
    public GameObject panObject;

    bool _playing;
    float _endTime;

    public void Play() => Play(m_AudioEvent);

    public void Play(AudioEvent audioEvent)
    {
        if (audioEvent == null)
            return;
        m_AudioEvent = audioEvent;
        _playing = true;
        _endTime = Time.time + audioEvent.Length;
    }

    public void Stop() => _playing = false;

    public bool GetIsPlaying() => _playing && Time.time < _endTime;
}
