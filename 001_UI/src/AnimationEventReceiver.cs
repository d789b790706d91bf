/*
 * A state machine behaviour that turns animator state enter and exit callbacks into two static
 * events, together with register and filter helpers for IAnimationEventListener. The events are
 * static, so every listener hears transitions from every animator using this behaviour. Listeners
 * use IsEventReceiver to keep only those from their own Animator.
 */
using UnityEngine;
using System;

public class AnimationEventReceiver : StateMachineBehaviour {
	public class AnimationEventArgs {
		public Animator Animator;
		public AnimatorStateInfo StateInfo;
		public int LayerIndex;

		public AnimationEventArgs(Animator animator, AnimatorStateInfo state, int index) {
			Animator = animator;
			StateInfo = state;
			LayerIndex = index;
		}
	}

	public static event Action<AnimationEventArgs> OnStateStarted;
	public static event Action<AnimationEventArgs> OnStateFinished;

	/// <summary>
	/// Removing before adding keeps a listener subscribed once, even if Register is called
	/// repeatedly.
	/// </summary>
	public static void Register(IAnimationEventListener l) {
		OnStateStarted -= l.OnStateStarted;
		OnStateFinished -= l.OnStateFinished;
		OnStateStarted += l.OnStateStarted;
		OnStateFinished += l.OnStateFinished;
	}

	public static void Unregister(IAnimationEventListener l) {
		OnStateStarted -= l.OnStateStarted;
		OnStateFinished -= l.OnStateFinished;
	}

	/// <summary>
	/// False for null args or args without an animator. Otherwise this is a reference comparison
	/// with the listener's animator.
	/// </summary>
	public static bool IsEventReceiver(Animator source, AnimationEventArgs args) {
		if(args == null || args.Animator == null) return false;

		Animator sourceAnimator = args.Animator;

		return sourceAnimator == source;
	}

	/// <summary>
	/// A new args object is created for each callback, and the event fires before the base call.
	/// </summary>
	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		if(OnStateStarted != null)
			OnStateStarted(new AnimationEventArgs(animator, stateInfo, layerIndex));

		base.OnStateEnter(animator, stateInfo, layerIndex);
	}

	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		if(OnStateFinished != null)
			OnStateFinished(new AnimationEventArgs(animator, stateInfo, layerIndex));

		base.OnStateExit(animator, stateInfo, layerIndex);
	}
}
