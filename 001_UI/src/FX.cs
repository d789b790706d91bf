/*
 * Runs a timed effect built from tracks through a small state machine. Play on the base sets IDLE
 * and then PLAYING. Each UpdateState call passes CurrentTime to the tracks and then advances it by
 * dt, and reaching fxLength moves the effect to WAIT_AFTER_PLAYING. In that state a looping effect
 * keeps wrapping its time to zero. A non-looping effect has its tracks stopped, and once
 * HasFinished finds no live particle system and the game was entered from the menu, it sends END
 * to the listener and destroys its GameObject.
 */
using UnityEngine;
using System;

[System.Serializable]
public class FX: FXBase
{
	[System.NonSerialized]
	public AnimationClip targetAnim;
	[System.NonSerialized]
	public float previewTime = 0.0f;
	/// <summary>
	/// Copied into fxLength on Awake and on each switch to IDLE. With the default of -1, the first
	/// PLAYING update already reaches CurrentTime &gt;= fxLength, since 0 + dt &gt;= -1.
	/// </summary>
	public float length = -1.0f;			// length of FX
	public bool loop = true;

	public FX()
	{
	}
	
	public void Awake() 
	{
		fxLength = length;
	}

	/// <summary>
	/// The effect counts as finished unless an active particle track has a ParticleSystem on its
	/// prefab instance that still holds particles or is alive; the scan stops at the first such
	/// system. Inactive tracks and prefab tracks whose instance is gone are skipped, so an effect
	/// with no live particle tracks is finished.
	/// </summary>
	public override bool HasFinished()
	{
		bool is_finished = true;
		
		for(int i = 0; i < fxTrackList.Count; ++i) {
			if(!fxTrackList[i].IsActive) {
				continue;
			}
			
			FXParticleTrack pt = fxTrackList[i] as FXParticleTrack;
			if(fxTrackList[i].UsesPrefab() && fxTrackList[i].PrefabInstance == null) {
				continue;	
			}
			
			if(pt != null) {
				ParticleSystem ps = pt.PrefabInstance.GetComponent<ParticleSystem>();
				if(ps != null) {
					if(ps.particleCount>0 || ps.IsAlive()) {
						is_finished = false;
						break;
					}
				}
			}
		}	
		
		return is_finished;
	}
	
	public override void Stop()
	{
		base.Stop();
		// Stop on the base stops only active tracks; this state change then also stops every track
		// of a non-looping effect, inactive ones included.
		SetFXState(FXBase.FXState.WAIT_AFTER_PLAYING);
	}
	
	public override void SetFXState(FXBase.FXState state)
	{
		currentState = state;
		switch(state) {
			case FXBase.FXState.IDLE:
				previewTime = 0.0f;
				CurrentTime = 0.0f;
        fxLength = length;
				break;
			case FXBase.FXState.WAIT_AFTER_PLAYING:
				if(loop == false) {
					foreach(FXTrack track in fxTrackList) {
						track.Stop();
					}
				}
				break;				
			case FXBase.FXState.PLAYING:
				CurrentTime = 0.0f;
				
				for(int i=0; i<fxTrackList.Count; ++i) {
					// Tracks without a prefab instance are skipped. For the others the asset is
					// set up again on targetEntity, and any FXTransform on the instance is enabled
					// and given the track's transformInfo.
					if(fxTrackList[i].UsesPrefab() && fxTrackList[i].PrefabInstance != null) {
						fxTrackList[i].SetupAsset(targetEntity, false);
						FXTransform transform = fxTrackList[i].PrefabInstance.GetComponent<FXTransform>();
						if(transform != null) {
							transform.enabled = true;
							transform.transformInfo = fxTrackList[i].transformInfo;
						}
					}
				}
				break;
		}
	}	
	
	public override void UpdateState(float dt)
	{
		switch(currentState)
		{
			case FXBase.FXState.IDLE:
				// just update lighting tracks
					for(int i=0; i<fxTrackList.Count; ++i) {
						if(fxTrackList[i].GetType() == typeof(FXEnvironmentLightingTrack) || fxTrackList[i].GetType() == typeof(FXUILightingTrack)) {
							fxTrackList[i].UpdateTrack(CurrentTime);
						}
					}
				
				if(preview == true) {					
					for(int i=0; i<fxTrackList.Count; ++i) {
						if(fxTrackList[i].GetType() != typeof(FXEnvironmentLightingTrack) || fxTrackList[i].GetType() == typeof(FXUILightingTrack)) {
							fxTrackList[i].UpdateTrack(CurrentTime);
						}		
					}
					CurrentTime = CurrentTime + dt;
				}
				break;
					
			case FXBase.FXState.WAIT_AFTER_PLAYING:
				if(HasFinished() == true) {
				if(listener != null) {
          listener.SendMessage("OnFXEvent", new FXBase.FXEventPayload(FXBase.FXEventType.END), SendMessageOptions.DontRequireReceiver);
				}
					
						if(loop == false && Setup.fromMenu) {
							Destroy(this.gameObject);
							return;
						}
				}
				
				for(int i=0; i<fxTrackList.Count; ++i) {
					fxTrackList[i].UpdateTrack(CurrentTime);
				}
	
				CurrentTime = CurrentTime + dt;
				
				// A looping effect restarts from zero each time fxLength is reached, so it stays
				// in this state and keeps updating its tracks until the state is changed from
				// outside.
				if(loop == true && CurrentTime >= fxLength) {
					CurrentTime = 0.0f;
				}
				
				break;
						
			case FXBase.FXState.PLAYING:
				for(int i=0; i<fxTrackList.Count; ++i) {
					fxTrackList[i].UpdateTrack(CurrentTime);
				}

				CurrentTime = CurrentTime + dt;
				if(CurrentTime >= fxLength) {
					SetFXState(FXBase.FXState.WAIT_AFTER_PLAYING);
				}
				break;
		}	
	}
	
	/// <summary>
	/// Only tracks with a live prefab instance are scaled, and repeated calls compound: scaling by
	/// 2 and then by 3 gives six times the stored scale.
	/// </summary>
	public void SetScale(float scale)
	{
		for(int i=0; i<fxTrackList.Count; ++i) {
			if(fxTrackList[i].PrefabInstance!=null) {
				// The scale is multiplied: a scale of 2 doubles the stored transform
				// scale.
				fxTrackList[i].transformInfo.scale *= scale;
			}
		}
	}
}
