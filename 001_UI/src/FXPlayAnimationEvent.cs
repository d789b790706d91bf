/*
 * Plays the prefab instance's Animation clip by sampling it manually. Start marks the
 * FXAnimationTrack as playing, and each update samples the clip at the time since the trigger.
 * Reset clears the track's playing flag.
 */
using UnityEngine;
[System.Serializable()]
[FXEvent( typeof( FXAnimationTrack ))]
public class FXPlayAnimationEvent : FXEvent
{
	private Animation anim = null;
	private FXAnimationTrack animTrack = null;
	
	public FXPlayAnimationEvent()
	{
	}
	
	public override void ResetEvent()
	{
		if((bool)animTrack)
		{
			animTrack.isAnimPlaying = false;
		}
	}
	
	public override void StartEvent ()
	{
		if( parentTrack != null && parentTrack.PrefabInstance != null)
		{
			anim = parentTrack.PrefabInstance.GetComponent<Animation>();
			if( anim != null)
			{
				animTrack = parentTrack as FXAnimationTrack;
				animTrack.isAnimPlaying = true;
			}
		}	
	}
	
	public override void UpdateEvent (float t)
	{
		if( anim != null && (bool)animTrack && animTrack.isAnimPlaying )
		{
			float timeSinceStart = t - this.TriggerTime;
			
			anim.clip.SampleAnimation( parentTrack.PrefabInstance, timeSinceStart );	
			
			// Once elapsed time reaches the clip length the track flag drops, so later updates
			// stop sampling.
			if( timeSinceStart >= anim.clip.length )
			{
				animTrack.isAnimPlaying = false;
			}
		}
	}
}
