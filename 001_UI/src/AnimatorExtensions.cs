using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Coroutines that start an animation and call back once it has played out. Run them with
/// StartCoroutine; a null or inactive component calls back at once.
/// </summary>
public static class AnimatorExtensions
{
	/// <summary>
	/// Sets the trigger, then waits until the state it leads to has played once (normalized time 1).
	/// </summary>
	public static IEnumerator TriggerWithCallback(this Animator animator, string trigger, Action callback)
	{
		if (animator != null && animator.isActiveAndEnabled)
		{
			animator.SetTrigger(trigger);
			// The transition is taken on the animator's next update.
			yield return null;
			AnimatorStateInfo info = animator.GetCurrentAnimatorStateInfo(0);
			while (animator != null && info.length > 0f && info.normalizedTime < 1f)
			{
				yield return null;
				info = animator.GetCurrentAnimatorStateInfo(0);
			}
		}

		if (callback != null)
		{
			callback();
		}
	}

	/// <summary>
	/// Plays the named clip and waits while it is playing.
	/// </summary>
	public static IEnumerator PlayWithCallback(this Animation animation, string clip, Action callback)
	{
		if (animation != null && animation.isActiveAndEnabled && animation.Play(clip))
		{
			yield return null;
			while (animation != null && animation.IsPlaying(clip))
			{
				yield return null;
			}
		}

		if (callback != null)
		{
			callback();
		}
	}

	/// <summary>
	/// Plays the component's default clip and waits while anything is playing.
	/// </summary>
	public static IEnumerator PlayWithCallback(this Animation animation, Action callback)
	{
		if (animation != null && animation.isActiveAndEnabled && animation.Play())
		{
			yield return null;
			while (animation != null && animation.isPlaying)
			{
				yield return null;
			}
		}

		if (callback != null)
		{
			callback();
		}
	}
}
