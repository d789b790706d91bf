/*
 * When an effect sends TriggerAnimation during play, plays the Animation component on this object,
 * using the named clip or the default one when none is given.
 */
using UnityEngine;

public class FXAnimationListener : FXMessageListener
{
  [FXEventMessageAttribute("TriggerAnimation")]
  public void TriggerAnimation(string animClip = "")
  {
    if (Application.isPlaying)
    {
      var anim = GetComponent<Animation>();
      if (string.IsNullOrEmpty(animClip))
        anim.Play();
      else
        anim.Play(animClip);
    }
  }
}
