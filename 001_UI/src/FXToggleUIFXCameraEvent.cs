using UnityEngine;

/// <summary>
/// Toggles whether or not FX is rendered on the Overlay UI Camera for 2d elements
/// </summary>
[System.Serializable]
[FXEvent( typeof( FXCameraModifierTrack ))]
public class FXToggleUIFXCameraEvent : FXEvent
{
	public bool enable = true;
	
	public FXToggleUIFXCameraEvent()
	{
		
	}
	
	public override void StartEvent ()
	{
		// The global flag changes even without a camera-modifier track; only the counter needs
		// one.
		RenderGlobals.Instance.PfxOnUICamera = enable;
		  
		if( parentTrack != null )
		{
			FXCameraModifierTrack tr = parentTrack as FXCameraModifierTrack;
			
			if( tr != null )
			{
				// Enable counts up and disable counts down, so matched pairs return the counter to
				// its start.
				if( enable == true )
				{
					tr.UIToggleCount++;
				}
				else
				{
					tr.UIToggleCount--;
				}	
			}
		}
	}
}
