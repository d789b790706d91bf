/*
 * Base timeline event whose virtual hooks for start, update, scrub, end, reset and initialize do
 * nothing until a derived event overrides them. The event's position is stored both as a frame and
 * as a trigger time, serialized to JSON under short names. The parent track link and the played
 * flag are kept out of JSON.
 */
using UnityEngine;

/// <summary>
/// Base class to FX Events. Derive and use FXEvent Attribute and FXEventTrack to customize behavior
/// </summary>
[System.Serializable]
public class FXEvent : ScriptableObject
{
	[Newtonsoft.Json.JsonIgnore]
	public FXTrack parentTrack;
	[Newtonsoft.Json.JsonIgnore][System.NonSerialized]
	public bool hasPlayedEvent = false;
	
	[Newtonsoft.Json.JsonProperty( PropertyName = "frame" )]
	public int currentframe;
	[Newtonsoft.Json.JsonProperty( PropertyName = "trigger" )]
	public float TriggerTime;
	
	public string eventId = string.Empty;
	
	[Newtonsoft.Json.JsonProperty( PropertyName = "duration" )]
	public float Duration = -1;
	
	public int Frame
	{ 
		get
		{
			return currentframe;
		} 
		set
		{
			currentframe = value;
			// Trigger time is the frame divided by 30, so frame 45 gives 1.5. Writing TriggerTime
			// directly leaves currentframe unchanged.
			TriggerTime = currentframe/(float)30.0;
		}
	}
	
	public virtual void StartEvent()
	{
		
		
	}
	
	public virtual void UpdateEvent( float time )
	{
		
	}
	
	public virtual void ScrubEvent( float time )
	{
		
	}
	
	public virtual void EndEvent()
	{
		
	}
	
	public virtual void ResetEvent()
	{
		
	}
	
	public virtual void Initialize()
	{
		
	}
}
