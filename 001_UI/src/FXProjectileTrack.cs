using UnityEngine;
using System;
using Newtonsoft.Json;

#if UNITY_EDITOR
using UnityEditor;
#endif

/// <summary>
/// Track holding the flight and hit projectile objects.
/// </summary>
[Serializable, ExecuteInEditMode]
public class FXProjectileTrack : FXTrack
{
	[JsonIgnore]
	public GameObject flightProjectile;

	[JsonIgnore]
	public GameObject hitProjectile;
   
	/// <summary>
	/// This track's behavior is independent of the move manager, skip over it
	/// when updating tracks.
	/// </summary>
	public override bool UsesPrefab()
	{
        return false;
	}
}
