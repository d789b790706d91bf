/*
 * On start, passes the configured message id and data string to the FXManager singleton to
 * broadcast to all its listeners.
 */
using UnityEngine;

[System.Serializable]
[FXEvent( typeof( FXMessageTrack ))]
public class FXBroadcastMessageEvent : FXEvent
{
	public string messageEventId = "OnTestMessage";
	public string messageData = string.Empty;
	
	public FXBroadcastMessageEvent()
	{
		
	}
	
	public override void StartEvent ()
	{
		FXManager.Instance.BroadMessageToAllListeners( messageEventId, messageData );
	}
}
