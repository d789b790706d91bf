using UnityEngine;
using PigeonCoopToolkit.Effects.Trails;

/// <summary>
/// Track holding a trail prefab (SmoothTrail); its FXTrailEvents switch emission on and off.
/// Emission stops with the track.
/// </summary>
[System.Serializable, ExecuteInEditMode]
public class FXTrailTrack : FXTrack
{
    public override void Stop()
    {
        base.Stop();
        if (PrefabInstance != null)
        {
            SmoothTrail trail = PrefabInstance.GetComponent<SmoothTrail>();
            if (trail != null)
            {
                trail.Emit = false;
            }
        }
    }
}
