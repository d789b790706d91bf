/*
 * Moves a separate motion target by the animator's root-motion position delta each animation
 * update, and forwards target-matching requests to the actor's animator. Setting MotionTarget also
 * caches that object's ActorController. OnAnimatorMove does nothing until the animator, the target
 * and that cached actor all exist and Enabled is true. The animator is looked up once in Awake, so
 * it must be on the same object as this component.
 */
using UnityEngine;
using Newtonsoft.Json;
using JsonFx.Json;

public class ActorRootMotion : MonoBehaviour 
{
	private Animator _animatorTarget;
	private GameObject _motionTarget;
	private ActorController _actor;
	
	/// <summary>
	/// The actor is looked up only when a non-null target is assigned; assigning null keeps the old
	/// cached actor.
	/// </summary>
	public GameObject MotionTarget { get { return _motionTarget; } set { _motionTarget = value; if (_motionTarget != null) { _actor = _motionTarget.GetComponent<ActorController>(); } } }
	public float LastMotion { get; private set; }
	public bool RunUsesRootMotion = true;
	
	public AnimationCurve JumpBackCurve = new AnimationCurve(new Keyframe(0.0f, 0.0f), new Keyframe(1.0f, 1.0f));
	public float JumpBackTime = 0.6f;
	public AnimationCurve JumpForwardCurve = new AnimationCurve(new Keyframe(0.0f, 0.0f), new Keyframe(1.0f, 1.0f));
	public float JumpForwardTime = 0.6f;
	public AnimationCurve ResetRotationCurve = new AnimationCurve(new Keyframe(0.0f, 0.0f), new Keyframe(1.0f, 1.0f));
	public float ResetRotationTime = 0.5f;
	public bool Enabled = true;

	public void Awake()
	{
		_animatorTarget = GetComponent<Animator>();
	}

	public void OnAnimatorMove()
	{
		if(_animatorTarget == null) 
		{
			Debug.LogWarning("This object needs an animator component!");
			return;
		}
		
		if(MotionTarget == null)
		{
			return;
		}
		
		if(_actor == null)
		{
			return;
		}
		
		if(Enabled == false)
		{
			return;
		}
		
		// Only translation is applied, and rotation deltas are ignored; LastMotion keeps this
		// frame's moved distance.
		LastMotion = _animatorTarget.deltaPosition.magnitude;
		Vector3 newPosition = MotionTarget.transform.position + _animatorTarget.deltaPosition;
		MotionTarget.transform.position = newPosition;
	}
	
	public void MatchTarget(Vector3 matchPosition, Quaternion matchRotation, AvatarTarget target, MatchTargetWeightMask weightMask, float normalisedStartTime, float normalisedEndTime)
	{
		if(_actor == null || _actor.ActorAnimControl == null || _actor.ActorAnimControl.ActorAnimator == null)
		{
			return;
		}
		
		// A match that is already running is left alone rather than restarted.
		if(_actor.ActorAnimControl.ActorAnimator.isMatchingTarget == true)
		{
			return;
		}
		
		// Get current state normalisedTime.
		float currentNormTime = Mathf.Repeat(_actor.ActorAnimControl.ActorAnimator.GetCurrentAnimatorStateInfo(0).normalizedTime, 1f);
		// Repeat wraps looping time into the range 0 to 1, so 2.3 becomes 0.3; a request whose end
		// time has already passed in the current loop is dropped.
		if(currentNormTime > normalisedEndTime)
		{
			return; 
		}

		_actor.ActorAnimControl.ActorAnimator.MatchTarget(matchPosition, matchRotation, target, weightMask, normalisedStartTime, normalisedEndTime);
	}
}
