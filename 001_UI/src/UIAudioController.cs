/*
 * Plays UI sounds through the audio manager. The auto-play event plays once in Start, and the
 * other event plays each time Play is called; each is skipped when unassigned.
 */
using System;
using UnityEngine;
[Serializable()]
public class UIAudioController : MonoBehaviour
{
    public AudioEvent audioEvent;
    public AudioEvent AutoPlayEvent;

    void Start()
    {
       if(AutoPlayEvent != null)
       {
           AudioManager.Instance.PlayUI(AutoPlayEvent);
       }
    }

    public void Play()
    {
        if (audioEvent != null && AudioManager.Instance != null)
            AudioManager.Instance.PlayUI(audioEvent);
    }
}
