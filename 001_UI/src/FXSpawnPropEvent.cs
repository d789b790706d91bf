/*
 * On start, registers a prop by id with the FX prop manager, using the track's prefab instance. It
 * then initializes the returned instance's FXTransform from the prefab's transform info and
 * activates it. A null result from the manager leaves everything untouched.
 */
using UnityEngine;
/// <summary>
/// Spawns a prop from the current FX by ID
/// </summary>
[System.Serializable]
[FXEvent( typeof( FXPropTrack ))]
public class FXSpawnPropEvent : FXEvent
{
	public string propId = string.Empty;
	
	public FXSpawnPropEvent()
	{
		
	}
	
	public override void StartEvent ()
	{
		GameObject propInstance = FXPropManager.Instance.RegisterProp( parentTrack.PrefabInstance, propId );
		
		if( propInstance != null)
		{
			FXTransform propTransform = propInstance.GetComponent<FXTransform>();
			propTransform.Initialize( parentTrack.PrefabInstance.GetComponent<FXTransform>().transformInfo );
			propInstance.SetActive( true );
		}
	}
}
