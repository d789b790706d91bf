/*
 * Forwards the TreasureAnimation effect event as a ShowTreasure message to this object, in play
 * mode only.
 */
using UnityEngine;

public class FXTreasureListener : FXMessageListener
{
    [FXEventMessage("TreasureAnimation")]
    public void TriggerAnimation()
    {
        if (Application.isPlaying)
        {
            gameObject.SendMessage("ShowTreasure", SendMessageOptions.DontRequireReceiver);
        }
    }
}
