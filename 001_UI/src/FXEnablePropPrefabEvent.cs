/*
 * On start, activates or deactivates the parent track's whole prefab instance game object
 * according to isEnabled.
 */
using UnityEngine;
[System.Serializable]
[FXEvent( typeof( FXPropTrack ))]
public class FXEnablePropPrefabEvent : FXEvent
{
	public bool isEnabled = true;
	
	public FXEnablePropPrefabEvent()
	{
		
	}
	
	public override void StartEvent ()
	{
		if( parentTrack != null && parentTrack.PrefabInstance != null )
		{
			parentTrack.PrefabInstance.SetActive( isEnabled );
		}
	}
}
