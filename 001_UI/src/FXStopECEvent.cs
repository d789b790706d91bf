/*
 * On start, asks the parent FXECTrack to unregister the FX instance stored under instanceId; an
 * empty id does nothing.
 */
using UnityEngine;

[System.Serializable]
[FXEvent( typeof( FXECTrack ))]
public class FXStopECEvent : FXEvent
{
	public string instanceId = string.Empty;
	
	public FXStopECEvent()
	{
		
	}
	
	public override void StartEvent ()
	{
		if(!string.IsNullOrEmpty(instanceId))
		{
			FXECTrack track = parentTrack as FXECTrack; 
			track.UnRegisterFXInstance(instanceId);
		}
	}
}
