using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// FXEC track. Used to pair with the gameplay extra event FXSpawnEvent. Functions
/// tell the container what instnaces need to be stopped when early exiting.
/// </summary>
[System.Serializable, ExecuteInEditMode]
public class FXECTrack : FXTrack
{
	/// <summary>
	/// This track's behavior is independent of the move manager, skip over it
	/// when updating tracks.
	/// </summary>
	public override bool UsesPrefab()
	{
        return false;
	}

    /// <summary>
    /// This is leftoer from the floormarker system. Setting the prefab variable to null. restores the projector to default.
    /// </summary>
    public override void ClearPrefab()
	{
		base.ClearPrefab();
    }

    /// <summary>
    /// Not serialized, so registrations exist only while the instance lives.
    /// </summary>
    [NonSerialized, JsonIgnore]
    Dictionary<string, FX> activeFX = new Dictionary<string, FX>();

    public void RegisterFXInstance(FXSpawnECEvent fxEvent)
    {
        // A duplicate id is ignored and the first registered instance is kept.
        if (!activeFX.ContainsKey(fxEvent.instanceId))
        {
            activeFX.Add(fxEvent.instanceId, fxEvent.instance);
        }
    }

    public void UnRegisterFXInstance(string id)
    {
        // Unknown ids are ignored. Looping is cleared before stopping, and the entry is then
        // dropped.
        if(activeFX.ContainsKey(id))
        {
            activeFX[id].loop = false;
            activeFX[id].Stop();

            activeFX.Remove(id);
        }
    }
}
