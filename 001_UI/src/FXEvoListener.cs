/*
 * When an effect sends OnMoveFXEvent during play, swaps the character view's current model for the
 * next one.
 */
using UnityEngine;

public class FXEvoListener : FXMessageListener
{
  [FXEventMessageAttribute("OnMoveFXEvent")]
  public void OnMoveFXEvent()
  {
    if (Application.isPlaying)
    {
      var cvc = GetComponent<UI.CharacterViewController>();

      cvc.SwapCurrentModelWithNext();
    }
  }
}
