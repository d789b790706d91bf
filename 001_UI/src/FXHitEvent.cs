using UnityEngine;
[System.Serializable]
[FXEvent( typeof( FXHitTrack ))]
public class FXHitEvent : FXEvent
{
	public float hitPercentage;
	
	public FXHitEvent()
	{
		
	}
	
	//This event kicks off the actual hit on the target
	public override void StartEvent ()
	{
		if(parentTrack != null)
		{
			// Only works when the track belongs to a Move.
			Move move = parentTrack.parentContainer as Move;
			move.FireHitEvent();
		}
	}
}
