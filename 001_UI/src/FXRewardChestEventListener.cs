/*
 * Relays the OpenChest and SpawnChest effect messages during play as OnChestOpened and OnChestFall
 * messages to this object's components, raising no error if none handles them.
 */
using UnityEngine;

public class FXRewardChestEventListener : FXMessageListener
{
  [FXEventMessageAttribute("OpenChest")]
  public void TriggerChestOpened()
  {
    if (Application.isPlaying)
    {
      gameObject.SendMessage("OnChestOpened", SendMessageOptions.DontRequireReceiver);
    }
  }

  [FXEventMessageAttribute("SpawnChest")]
  public void TriggerChestFall()
  {
    if (Application.isPlaying)
    {
      gameObject.SendMessage("OnChestFall", SendMessageOptions.DontRequireReceiver);
    }
  }

}
