using UnityEngine;

/// <summary>
/// Activates a particle system and configures all child particles such that changes to velocity, or spawn rate won't update in preview mode.
/// Also manages simulating the particle effect into the future by the seconds passed in since it started.
/// </summary>
[System.Serializable]
[FXEvent( typeof( FXParticleTrack ))]
public class FXSpawnParticleEvent : FXEvent
{
	/// <summary>
	/// Only becomes true when Setup.mainGame is set; ResetEvent clears it.
	/// </summary>
	bool isActive = false;
	
	float lastTime = 0;
	
	ParticleSystem ps = null;
	
	public FXSpawnParticleEvent()
	{
		
	}
	
	public override void StartEvent ()
	{
		if( parentTrack != null && parentTrack.PrefabInstance != null )
		{
			ps = parentTrack.PrefabInstance.GetComponent<ParticleSystem>();	
			
			if(ps != null && ps.isPlaying == false)
			{
				// For an FX container already started in the main game the restart is skipped;
				// other containers always restart.
				if(!isActive || parentTrack.parentContainer.GetType() != typeof(FX))
				{
					ps.enableEmission = true;
					// Stop and Clear first so every start begins from an empty system.
					ps.Stop( true );
					ps.Clear(true);
					
					// A tiny step with restart on rewinds the system to time zero before playing.
					ps.Simulate( 0.001f, true );
					ps.Play( true );
					
					parentTrack.PrefabInstance.GetComponent<FXParticleTransform>().CheckLock();
					
					if(Setup.mainGame) isActive = true;
				}
			}
			// Scrub deltas are measured from the trigger time, so the first update advances t -
			// TriggerTime.
			lastTime = TriggerTime;	
		}
	}
	/// <summary>
	/// Controls the scrolling of the particle system through the timeline. Computes the current time and feeds it to the particle system.
	/// </summary>
	/// <param name="t">The time since the FX started.</param>
	public override void UpdateEvent ( float t )
	{
		if( Application.isPlaying == false && parentTrack.PrefabInstance != null )
		{
			float timeSinceLast = t - lastTime;
			lastTime = t;
			
			//Extra Safety
			if(timeSinceLast <= 0)
			{
				timeSinceLast = 0;
			}
			
			if( ps != null )
			{	
				// Restart off advances the current state by the delta, e.g. scrubbing from 1.0 to
				// 1.25 s simulates 0.25 s.
				ps.Simulate( timeSinceLast, true, false );
			}
		}
	}
	
	public override void ResetEvent ()
	{
		Debug.Log("FXSpawnParticleEvent: Reset Event");
		
		if( parentTrack != null &&  parentTrack.PrefabInstance != null )
		{
			isActive = false;
			
			parentTrack.PrefabInstance.GetComponent<FXTransform>().Clear();
			
			if( ps != null )
			{
				ps.enableEmission = false;
				ps.Stop ( true );
				// Rewinds to time zero so the next start or scrub begins from an empty system.
				ps.Simulate( 0.001f, true );
			}
		}
	}
}
