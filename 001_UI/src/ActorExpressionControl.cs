/*
 * Makes an actor blink at random intervals. While blinking is allowed, Update adds up frame time
 * and, once it passes a randomly drawn threshold, restarts the Blink state on animator layer 1 and
 * draws a new threshold. Start sets the lowest allowed wait to the length of the clip resolved for
 * DefaultBlink and gives layer 1 full weight.
 */
using UnityEngine;

public class ActorExpressionControl : MonoBehaviour
{
    private float blinkCheck = 0f;
    /// <summary>
    /// Upper bound of the random wait, while blinkDelayMin is the lower bound; with a 0.5 s clip
    /// each wait falls between 0.5 and 6 seconds.
    /// </summary>
    public float blinkDelay = 6f; // seconds until next blink
    private float blinkDelayMin = 1f;
	public bool allowBlink = true;
    
    private float blinkTime = 0f;

    private ActorAnimationControl ac;

    // Use this for initialization
    void Start()
    {
        blinkTime = 0f;

        // The first threshold is drawn with the default minimum of 1, before the clip length is
        // read below.
        CalculateNextBlink();

        ac = GetComponent<ActorAnimationControl>();
        if (ac == null)
        {
            Debug.LogError("No ActorAnimationControl!");
        }

        ActorAnimationControl actorAnimationControl = GetComponent<ActorAnimationControl>();
        if (actorAnimationControl != null)
        {
            AnimationClip clip = actorAnimationControl.GetClip(actorAnimationControl.GetAnimOverrideClipName("DefaultBlink"));
            if (clip != null)
            {
                blinkDelayMin = clip.length;            
            }
        }

        // A clip of zero length would allow back-to-back waits of zero, so the minimum falls back
        // to one second.
        if (blinkDelayMin <= 0)
            blinkDelayMin = 1f;

        if (ac != null)
		    ac.ActorAnimator.SetLayerWeight(1, 1f);
    }

    private void CalculateNextBlink()
    {
        blinkCheck = Random.Range(blinkDelayMin, blinkDelay);
    }

    private void EnableBlink(bool enable)
    {
        allowBlink = enable;
    }

    // Update is called once per frame
    void Update()
    {
        if (ac == null)
        {
            return;
        }
        if (allowBlink)
        {
            blinkTime += Time.deltaTime;

            // The timer resets only here, so time spent with blinking disabled does not count
            // toward the next blink.
            if (blinkTime >= blinkCheck)
            {
                CalculateNextBlink();

                ac.ActorAnimator.Play("Blink", 1, 0f);

                blinkTime = 0f;
            }
        }
    }

}
