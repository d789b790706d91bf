using UnityEngine;

/// <summary>
/// This track performs a battlefield hit based on a frame, rather than on container start.
/// </summary>
[System.Serializable, ExecuteInEditMode]
public class FXHitTrack : FXTrack
{
	/// <summary>
	/// This track's behavior is independent of the move manager, skip over it
	/// when updating tracks.
	/// </summary>
	public override bool UsesPrefab()
	{
        // No prefab is used; the hit is triggered from a frame on the track instead.
        return false;
	}
}
