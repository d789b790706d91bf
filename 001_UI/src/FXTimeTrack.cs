using UnityEngine;
using System;
using Newtonsoft.Json;

#if UNITY_EDITOR
using UnityEditor;
#endif

/// <summary>
/// Track to control animation playback speed over normalized time.
/// </summary>
[Serializable, ExecuteInEditMode]
public class FXTimeTrack : FXTrack
{
    public AnimationCurve timeScale = AnimationCurve.Linear(0, 1, 1, 1);

    /// <summary>
    /// This track's behavior is independent of the move manager, skip over it
    /// when updating tracks.
    /// </summary>
    public override bool UsesPrefab()
	{
        return false;
	}

    public override void UpdateTrack(float time)
    {
        if (!this.IsActive)
        {
            return;
        }

        base.UpdateTrack(time);
        
        if (parentContainer == null)
        {
            return;
        }

        //Global time will NOT work in scene creator, but we don't use it anyway
        if (parentContainer.fxLength > 0)
        {
            var normalized = time / parentContainer.fxLength;

            parentContainer.SetTimeScale(timeScale.Evaluate(normalized));         
        }
    }
}
