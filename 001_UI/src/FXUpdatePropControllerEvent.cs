/*
 * An event on prop tracks. When started, it sets the enabled flag of one prop in the target
 * entity's FXPropController; when initialized, it marks the owning effect as needing auto
 * visibility.
 */
using UnityEngine;

[System.Serializable, FXEvent(typeof(FXPropTrack))]
public class FXUpdatePropControllerEvent : FXEvent 
{	
	public int propIndex = 0;
    public bool isEnabled = true;

	public FXUpdatePropControllerEvent() 
	{		
	}
	
	public override void Initialize () 
	{
		if(parentTrack!=null && parentTrack.parentContainer!=null) {
			parentTrack.parentContainer.requiredAutoVisiblity = true;
		}
	}
	
	public override void StartEvent() 
	{		
		FXPropController prop_controller = parentTrack.parentContainer.targetEntity.GetComponent<FXPropController>();
		if(prop_controller != null) {
			// An empty prop list or an index past the end leaves every prop unchanged.
			if(prop_controller.propList.Count > 0 && propIndex < prop_controller.propList.Count) {		
				prop_controller.propList[propIndex].propEnable = isEnabled;
			}
		}
	}	
}
