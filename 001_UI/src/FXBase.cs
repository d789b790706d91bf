/*
 * Base container for an effect: it holds the ordered track list, the play state, a running time
 * and a listener GameObject that receives events through SendMessage. Play resets the projectile
 * index and requests IDLE and then PLAYING through the virtual SetFXState, which does nothing
 * here. UpdateState then pushes the current time to the tracks on each call. Initializing,
 * destroying assets, resetting, stopping and serializing in touch only active tracks. Serializing
 * out, destruction and ClearInstances touch every track.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[System.Serializable]
public class FXBase : MonoBehaviour 
{	
	/// <summary>
	/// Payload sent with listener messages: END carries no data, and CUSTOM carries the object
	/// passed to EmitEvent.
	/// </summary>
	public class FXEventPayload
	{
		FXEventType eventType;
		object val;

		public FXEventPayload(FXEventType t) 
		{
			eventType = t;
			val = null;
		}
		public FXEventPayload(FXEventType t, object o) 
		{
			eventType = t;
			val = o;
		}
		public FXEventType EventType {
			get { return eventType; }
		}
    public object EventData {
      get { return val; }
    }
	}
	
	public enum FXState {
		IDLE = 0,
		PLAYING,
		WAIT_AFTER_PLAYING,
		PLAYED
	}

	public enum FXEventType {
		END = 0,
		HIT,
		CUSTOM
	}

	[System.NonSerialized]
	public GameObject targetEntity;
	
	public GameObject listener = null;
	public List<FXTrack> fxTrackList = new List<FXTrack>();
	
	[System.NonSerialized]
	public FXState currentState = FXState.IDLE;
	
	
	[System.NonSerialized]
	public float fxLength = -1.0f;
	[System.NonSerialized]
	public float timeScale = 1.0f;
	
	[System.NonSerialized]
	public bool requiredAutoVisiblity = false;
	
	[System.NonSerialized]
	private float currentTime = 0;
	
	[System.NonSerialized]
	public bool preview = false;	
	
	[System.NonSerialized]
	private int projectileIndex = 0;	
	
	/// <summary>
	/// The new scale takes effect only while the game is playing and was entered from the menu. In
	/// that case the battle manager receives it when one exists, and otherwise Unity's global
	/// Time.timeScale is set directly. In all other cases the value is only stored.
	/// </summary>
	public void SetTimeScale(float ts) {
		timeScale = ts;

		if(Application.isPlaying && Setup.fromMenu) {
			if(BattleManager.Instance != null) {
				BattleManager.Instance.SetBattleTimeScale(timeScale);
			}
			else {
				Time.timeScale = timeScale;
			}
		}
	}
	
	public float CurrentTime {
		get {
			return currentTime;
		}
		set {
			currentTime = value;
		}
	}
	
	public void RegisterListener(GameObject go)
	{
		listener = go;
	}
	
	public virtual void SetFXState(FXState state)
	{
	}
	
	public void UpdateTrack(float time)
	{
		for(int i=0; i<fxTrackList.Count; ++i) {
			fxTrackList[i].UpdateTrack(time);
		}
	}	
	/// <summary>
	/// Removes null entries in place. The index steps back after each removal so that the element
	/// shifted into slot i is checked as well.
	/// </summary>
	public void CleanUp()
	{
		for(int i=0; i<fxTrackList.Count; ++i) {
			FXTrack track = fxTrackList[i];
			if(track == null) {
				fxTrackList.RemoveAt(i);
				i--;
			}
		}
	}
	
	/// <summary>
	/// Each active track receives its position in the list together with the id. Inactive tracks
	/// are skipped but still occupy a position.
	/// </summary>
	public void SerializeIn(string id)
	{
		for(int i=0; i<fxTrackList.Count; ++i) {
			if(fxTrackList[i].IsActive) {
				fxTrackList[i].SerializeEventsIn(i, id);
			}
		}
	}
	
	public void SerializeOut()
	{
		for(int i=0; i<fxTrackList.Count; ++i) {
			fxTrackList[i].SerializeEventsOut();
		}
	}
			
	/// <summary>
	/// Prefabs of active tracks are cleared first, then every track object is destroyed and the
	/// listener reference is dropped.
	/// </summary>
	public void OnDestroy()
	{
		DestroyAssets();
		for(int i=0; i<fxTrackList.Count; ++i) {
			Destroy(fxTrackList[i]);
		}

		listener = null;
	}
	
	public virtual void InitializeAssets(int group = 0)
	{
		for(int i=0; i<fxTrackList.Count; ++i) {
			if(fxTrackList[i].IsActive) {
				fxTrackList[i].Initialize();
			}
		}
	}

	public virtual void DestroyAssets()
	{		
		for(int i=0; i<fxTrackList.Count; ++i) {
			if(fxTrackList[i].IsActive) {
				fxTrackList[i].ClearPrefab();
			}
		}
	}
	
	public virtual void Reset()
	{
		for(int i=0; i<fxTrackList.Count; ++i) {
			if(fxTrackList[i].IsActive) {
				fxTrackList[i].Reset();
			}
		}
	}
	
	public virtual bool HasFinished()
	{
		return true;	
	}
	
	public virtual void Stop()
	{
		for(int i=0; i<fxTrackList.Count; ++i) {
			if(fxTrackList[i].IsActive) {
				fxTrackList[i].Stop();
			}
		}
	}
	
	/// <summary>
	/// A null type clears the prefab of every track, active or not. Otherwise only tracks whose
	/// exact runtime type equals t are cleared, so subclasses of t are not matched.
	/// </summary>
	public void ClearInstances(Type t = null)
	{
		for(int i=0; i<fxTrackList.Count; ++i) {
			if(t == null || fxTrackList[i].GetType() == t) {
				fxTrackList[i].ClearPrefab();
			}
		}
	}
		
	public void EnablePreview(bool enable = false)
	{
		preview = enable;
	}
	
	/// <summary>
	/// IDLE is set before PLAYING so that a subclass such as FX first resets its time and length,
	/// and only then sets up the track assets.
	/// </summary>
	public virtual void Play()
	{
		projectileIndex = 0;
		
		SetFXState(FXState.IDLE);
		SetFXState(FXState.PLAYING);
	}
	
	public int ProjectileIndex {
		get {
			return projectileIndex;
		}
	}
	
	/// <summary>
	/// Only Play resets this counter to zero.
	/// </summary>
	public void AdvanceProjectileIndex() {
		projectileIndex++;
	}
	
	public void EmitEvent(string eventName, object o)
	{
		if(listener != null) {
			listener.SendMessage(eventName, new FXBase.FXEventPayload(FXEventType.CUSTOM, o), SendMessageOptions.DontRequireReceiver);
		}
	}
	
	public bool IsPreview()
	{
		return preview;
	}
	
	/// <summary>
	/// Matches the exact runtime type, so subclasses of T are left out. Returns an empty list when
	/// no track matches.
	/// </summary>
	public List<FXTrack> GetTracksOfType<T>() where T:FXTrack
	{
		List<FXTrack> l = new List<FXTrack>();
		
		for(int i=0; i<fxTrackList.Count; ++i) {
			if(fxTrackList[i].GetType() == typeof(T)) {
				l.Add(fxTrackList[i]);
			}
		}

		return l;
	}

  /// <summary>
  /// Default per-frame step. In WAIT_AFTER_PLAYING, once HasFinished holds (always, unless
  /// overridden) and the game came from the menu, END is sent and the object is destroyed. PLAYING
  /// switches to WAIT_AFTER_PLAYING only in that menu case; otherwise time keeps advancing past
  /// fxLength.
  /// </summary>
  public virtual void UpdateState(float dt)
  {
    switch(currentState)
    {
      case FXBase.FXState.IDLE:
        // just update lighting tracks
          for(int i=0; i<fxTrackList.Count; ++i) {
            if(fxTrackList[i].GetType() == typeof(FXEnvironmentLightingTrack) || fxTrackList[i].GetType() == typeof(FXUILightingTrack)) {
              fxTrackList[i].UpdateTrack(currentTime);
            }
          }
        
        if(preview == true) {         
          for(int i=0; i<fxTrackList.Count; ++i) {
            if(fxTrackList[i].GetType() != typeof(FXEnvironmentLightingTrack) || fxTrackList[i].GetType() == typeof(FXUILightingTrack)) {
              fxTrackList[i].UpdateTrack(currentTime);
            }   
          }
          currentTime = currentTime + dt;
        }
        break;
          
      case FXBase.FXState.WAIT_AFTER_PLAYING:
        if(HasFinished() == true) {
          if(listener != null) {
          listener.SendMessage("OnFXEvent", new FXBase.FXEventPayload(FXEventType.END), SendMessageOptions.DontRequireReceiver);
          }
          
          if(Setup.fromMenu) {
              Destroy(this.gameObject);
            return;
          }
        }
        
        for(int i=0; i<fxTrackList.Count; ++i) {
          fxTrackList[i].UpdateTrack(currentTime);
        }
  
        currentTime = currentTime + dt;
        
        break;
            
      case FXBase.FXState.PLAYING:
        for(int i=0; i<fxTrackList.Count; ++i) {
          fxTrackList[i].UpdateTrack(currentTime);
        }

        currentTime = currentTime + dt;
        if(currentTime >= fxLength) {
          if(Setup.fromMenu) {
            SetFXState(FXState.WAIT_AFTER_PLAYING);
          }
        }
          
        break;
    }   
  }
}
