using UnityEngine;

/// <summary>
/// This track performs a camera shake after the parent fx container is created. 
/// 
/// NOTE: THIS IS ONLY MEANT FOR IN ONE ANIMATION FX TELLS - NOT FOR BATTLE.
/// </summary>
[System.Serializable, ExecuteInEditMode]
public class FXCameraShakeTrack : FXTrack
{
	/// <summary>
	/// This track's behavior is independent of the move manager, skip over it
	/// when updating tracks.
	/// </summary>
	public override bool UsesPrefab()
	{
        // No prefab is used; the shake is tied to the parent container being created.
        return false;
	}
}
