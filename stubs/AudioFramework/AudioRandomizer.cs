// Stand-in for the audio framework's AudioRandomizer: plays an event through the AudioEmitter beside it every `frequency` seconds (no sound is output).
using System.Collections;
using UnityEngine;

public class AudioRandomizer : MonoBehaviour
{
    GameObject _eventObject;
    float _frequency;

    public void Setup(GameObject eventObject, float frequency)
    {
        _eventObject = eventObject;
        _frequency = frequency;
    }

    public void StartTimer()
    {
        StopAllCoroutines();
        StartCoroutine(Timer());
    }

    IEnumerator Timer()
    {
        while (_eventObject != null && _frequency > 0f)
        {
            yield return new WaitForSeconds(_frequency);
            AudioEmitter emitter = GetComponent<AudioEmitter>();
            AudioEvent ev = _eventObject != null ? _eventObject.GetComponent<AudioEvent>() : null;
            if (emitter != null && ev != null)
                emitter.Play(ev);
        }
    }
}
