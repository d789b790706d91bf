/*
 * On start, sets the enabled state of the FXTransform on the parent track's prefab instance to the
 * attach flag.
 */
using UnityEngine;
[System.Serializable]
[FXEvent( typeof( FXParticleTrack ))]
[FXEvent( typeof( FXDynamicLightTrack ))]
public class FXAttachEvent : FXEvent
{
	public bool attach = true;
	
	public FXAttachEvent()
	{
		
	}
	
	public override void StartEvent ()
	{
			
		FXTransform tfm = parentTrack.PrefabInstance.GetComponent<FXTransform>();
		tfm.enabled = attach;
	}
}
