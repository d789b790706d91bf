/*
 * Drives a PointLightController on the track's prefab instance. Starting the event switches the
 * controller and its light updates on or off together, and outside play mode it also turns on the
 * controller's preview. Each update outside play mode steps the light's simulation by the time
 * elapsed since the trigger.
 */
using UnityEngine;
[System.Serializable]
[FXEvent( typeof( FXDynamicLightTrack ))]
public class FXDynamicLightEvent : FXEvent
{
	public bool lightEnabled = true;
	
	public FXDynamicLightEvent()
	{
	}
	
	public override void StartEvent ()
	{
		if( parentTrack != null &&  parentTrack.PrefabInstance != null )
		{
			PointLightController controller = parentTrack.PrefabInstance.GetComponent<PointLightController> ();
			if( controller != null) 
			{
				if( !Application.isPlaying )
				{
					controller.enablePreview = true;	
				}
				controller.enabled = lightEnabled;
				controller.updateLight = lightEnabled;
			}
		}		
	}
	
	public override void UpdateEvent ( float t )
	{
		if( !Application.isPlaying && parentTrack.PrefabInstance != null )
		{
			// For example, t of 2.0 with a TriggerTime of 1.5 simulates at 0.5.
			float timeSinceStart = t - this.TriggerTime;
			parentTrack.PrefabInstance.GetComponent<PointLightController>().Simulate( timeSinceStart );
		}
	}
}
