/*
 * Passes a "FadeToLoading" FX event on as an FXFadeToLoading message to this object, but only in
 * play mode.
 */
using UI;
using UnityEngine;

public class FXHubListener : FXMessageListener
{
    [FXEventMessage("FadeToLoading")]
    public void FadeToLoading()
    {
        if (Application.isPlaying)
        {
            gameObject.SendMessage("FXFadeToLoading", SendMessageOptions.DontRequireReceiver);
        }
    }
}
