/*
 * Toggles a ProFlare component on the track's prefab instance: start applies flareEnabled, and
 * reset turns the flare off.
 */
using UnityEngine;

[System.Serializable]
[FXEvent( typeof( FXFlareTrack ))]
public class FXEnableFlareEvent : FXEvent
{
	public bool flareEnabled = true;
	
	[System.NonSerialized]
	ProFlare currentFlare;
	
	public FXEnableFlareEvent()
	{
		
	}
	
	public override void StartEvent ()
	{
		if( parentTrack != null &&  parentTrack.PrefabInstance != null )
		{
			// The flare lookup is cached in a non-serialized field, so reset acts only after a
			// start has found it.
			if( currentFlare == null )
			{
				currentFlare = parentTrack.PrefabInstance.GetComponent<ProFlare>();
			}
			
			currentFlare.enabled = flareEnabled;
		}
	}
	
	public override void ResetEvent ()
	{
		Debug.Log("FXEnableFlareEvent: Reset Event");
		if( parentTrack != null &&  parentTrack.PrefabInstance != null )
		{
			if(currentFlare != null)
			{
				currentFlare.enabled = false;
			}
		}
	}
}
