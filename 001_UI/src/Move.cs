/*
 * An effect tied to an attack that holds the hit targets, numbers and sends hit events to its
 * listener, and counts projectiles still in flight so that HasFinished waits for them. Play
 * refuses to start when a projectile track has no targets. Each state change resets time, stops
 * tracks or sets up track assets. In the editor, or when not started from the menu, UpdateState
 * also poses the target entity with targetAnim at the current time.
 */
using UnityEngine;
using System.Collections.Generic;		

[System.Serializable]
public class Move : FXBase 
{
	public AnimationClip targetAnim;
	
	[System.NonSerialized]
	public List<FXHitData> targetList = new List<FXHitData>();
	
	[System.NonSerialized]
	int currentHitEventIndex = 0;

	
	
	int _projectilesInFlight = 0;
	
	
	
	
	/// <summary>
	/// Sends the next queued target in order; the index advances even with no listener or a null
	/// entry, so those hits are skipped rather than retried.
	/// </summary>
	public void FireHitEvent()
	{
		if(listener != null && currentHitEventIndex < targetList.Count)
		{
			if(targetList[currentHitEventIndex] != null)
			{
				targetList[currentHitEventIndex].hitEventIndex = currentHitEventIndex;
				listener.SendMessage("OnFXHitEvent", new FXBase.FXEventPayload(FXBase.FXEventType.HIT, this.targetList[currentHitEventIndex]), SendMessageOptions.DontRequireReceiver);
			}
		}
		currentHitEventIndex++;
	}
	
	/// <summary>
	/// Projectile hits pass their own data but share the running index with the queued form.
	/// </summary>
	public void FireHitEvent(FXHitData hitData, bool secondary = false)
	{
		hitData.hitEventIndex = currentHitEventIndex;
		currentHitEventIndex++;
		if(listener != null)
		{
			listener.SendMessage("OnFXHitEvent", new FXBase.FXEventPayload(FXBase.FXEventType.HIT, hitData), SendMessageOptions.DontRequireReceiver);
		}
	}
	
	/// <summary>
	/// Not finished while any active particle track still has particles or a live system, or any
	/// projectile is in flight; tracks whose prefab was not instantiated are ignored.
	/// </summary>
	public override bool HasFinished ()
	{
		bool finished = true;
		
		for(int i = 0; i < fxTrackList.Count; i++)
		{
			if(fxTrackList[i].IsActive == false)
			{
				continue;
			}
			
			FXParticleTrack particleTrack = fxTrackList[i] as FXParticleTrack;
			if(fxTrackList[i].UsesPrefab() && fxTrackList[i].PrefabInstance == null)
			{
				continue;
			}
			if(particleTrack != null)
			{
				ParticleSystem ps = particleTrack.PrefabInstance.GetComponent<ParticleSystem>();
				if(ps != null)
				{
					if(ps.particleCount != 0 || ps.IsAlive())
					{
						finished = false;
						break;
					}
				}
			}
		}
		if((_projectilesInFlight) > 0)
		{
			finished = false;
		}
		
		return finished;
	}
	
	public void SetTargets(List<FXHitData> targets)
	{
		targetList.Clear();
		
		if(targets!= null)
		{
			for(int i = 0; i < targets.Count; i++)
			{
				targetList.Add(targets[i]);
			}
		}
		
	}
	
	public override void Play()
	{
		currentHitEventIndex = 0;
		for(int i = 0; i < fxTrackList.Count; i++)
		{
			// Exact type match: a track of a subclass of FXProjectileTrack does not trigger this
			// check.
			if(fxTrackList[i].GetType() == typeof(FXProjectileTrack))
			{
				if(targetList.Count == 0)
				{
					return;
				}
			}
		}
		
		base.Play();
	}
	
	public override void SetFXState (FXState state)
	{
		currentState = state;
		switch(state)
		{
			case FXState.IDLE:
			{
				CurrentTime = 0;
				fxLength = 0;
				
				if(targetAnim != null)
				{
					fxLength = targetAnim.length;
					
				}
			}
			break;
			case FXState.WAIT_AFTER_PLAYING:
			{
				for(int i = 0; i < fxTrackList.Count; i++)
				{
					fxTrackList[i].Stop();
				}
				
			}
			break;
			case FXState.PLAYING:
			{
				CurrentTime = 0;
				
				
				
				for(int i = 0; i < fxTrackList.Count; i++)
				{
					if(fxTrackList[i].UsesPrefab())
					{
						fxTrackList[i].SetupAsset(targetEntity, false);
						if(fxTrackList[i].PrefabInstance != null)
						{
							FXTransform transform = fxTrackList[i].PrefabInstance.GetComponent<FXTransform>();
							if(transform != null)
							{
								transform.enabled = true;
								// Hands over the track's own settings object, not a copy, so both
								// share it.
								transform.transformInfo = fxTrackList[i].transformInfo;
							}
							
						}
					}
				}
			}
			break;
		}
	}
	

	public override void UpdateState (float dt)
	{
		
		if(!Application.isPlaying || !Setup.fromMenu)
		{
			if(targetAnim != null && targetEntity != null)
			{
				targetAnim.SampleAnimation(targetEntity, CurrentTime);
			}
		}
		
		
		if(currentState !=  FXState.IDLE)
		{
			
			
			base.UpdateState(dt);
		}
	}
	
	public void ProjectileCreated()
	{
		_projectilesInFlight = Mathf.Clamp(_projectilesInFlight + 1, 0, int.MaxValue);
	}
	
	public void ProjectileDestroyed()
	{
		// Clamped at zero, so an extra ProjectileDestroyed cannot leave a negative count.
		_projectilesInFlight = Mathf.Clamp(_projectilesInFlight - 1, 0, int.MaxValue);
	}
}
