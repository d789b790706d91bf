using UnityEngine;
/// <summary>
/// Destroys a prop by ID
/// </summary>
[System.Serializable]
[FXEvent( typeof( FXPropTrack ))]
public class FXDestroyPropEvent : FXEvent
{
	public string propId = string.Empty;
	
	public FXDestroyPropEvent()
	{
		
	}
	
	public override void StartEvent ()
	{
		// Pairs with the RegisterProp call in FXSpawnPropEvent that uses the same propId.
		FXPropManager.Instance.UnRegisterPropById( propId );
	}
}
