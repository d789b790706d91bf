/*
 * Drives distortion overrides from a timeline track with two layers. UpdateTrack normalizes time
 * by the parent container's fxLength and, for each enabled layer, sends that layer's multiplier
 * and curve value to RenderGlobals' DistortionMixer on the MOVE or HIT channel. When started from
 * the menu, Awake takes the active flag from the render profile's distortion setting.
 */
using UnityEngine;
using System;
using Newtonsoft.Json;
using UnityEngine.PostProcessing;

/// <summary>
/// Track to override Distortion parameters on track length.
/// 
/// Only has 2 layers, which is enough for most usages. If you need 3 layers, see post fx bloom for example.
/// </summary>
[System.Serializable, ExecuteInEditMode]
public class FXDistortionTrack : FXTrack
{
    public bool additiveActive = false;
    public bool baseActive = true;
    
    public float multiplierOverride = 100;
    /// <summary>
    /// The default curve is flat at 0, so this layer contributes nothing until the curve is edited.
    /// </summary>
    public AnimationCurve contribution = AnimationCurve.Linear(0, 0, 1, 0);

    public float multiplierOverride2 = 100;
    public AnimationCurve contribution2 = AnimationCurve.Linear(0, 0, 1, 0);

    public override bool UsesPrefab()
	{
        return false;
	}

    public override void Awake()
    {
        if (Setup.fromMenu)
        {
            this.IsActive = RenderManager.Instance.ActiveProfile.postfx_distortion;
        }

        base.Awake();
    }

    public override void UpdateTrack(float time)
    {
        if (!this.IsActive)
        {
            return;
        }

        base.UpdateTrack(time);

        // A zero or negative fxLength sends nothing, which also avoids dividing by zero.
        if(parentContainer.fxLength > 0)
        {
            var normalized = time / parentContainer.fxLength;

            if (RenderGlobals.Instance != null)
            {
                if (baseActive)
                    RenderGlobals.Instance.DistortionMixer.SetOverrideChannel(RenderGlobals.OverrideChannel.MOVE, multiplierOverride, contribution.Evaluate(normalized));

                if (additiveActive)
                    RenderGlobals.Instance.DistortionMixer.SetOverrideChannel(RenderGlobals.OverrideChannel.HIT, multiplierOverride2, contribution2.Evaluate(normalized));
            }
        }
    }
}
