/*
 * Drives bloom overrides from a timeline track. UpdateTrack turns the track time into a fraction
 * of the parent container's fxLength. For each enabled layer, it evaluates that layer's curve at
 * that fraction and passes the layer's multiplier and the curve value to RenderGlobals' BloomMixer
 * on the MOVE, HIT or AILMENT channel. When started from the menu, Awake first takes the active
 * flag from the render profile's bloom setting.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.PostProcessing;

/// <summary>
/// Track to override Bloom parameters on track length.
/// 
/// Has 3 layers so we can take advantage of the underlying system's ability to blend
/// 3 separate sets of parameters, see FXBaseMixer for more.
/// </summary>
[System.Serializable, ExecuteInEditMode]
public class FXBloomTrack : FXTrack
{
    public bool additiveActive = false;
    public bool anotherAdditiveActive = false;
    public bool baseActive = true;

    /// <summary>
    /// Paired with contribution; both go to the MOVE channel when baseActive is set.
    /// </summary>
    public float multiplierOverride = 100;
    public AnimationCurve contribution = AnimationCurve.Linear(0, 0, 1, 0);

    public float multiplierOverride2 = 100;
    public AnimationCurve contribution2 = AnimationCurve.Linear(0, 0, 1, 0);

    public float multiplierOverride3 = 100;
    public AnimationCurve contribution3 = AnimationCurve.Linear(0, 0, 1, 0);

    public override bool UsesPrefab()
	{
        return false;
	}

    public override void Awake()
    {
        if (Setup.fromMenu)
        {
            this.IsActive = RenderManager.Instance.ActiveProfile.postfx_bloom;
        }

        base.Awake();
    }

    public override void OnDestroy()
    {
        if (parentContainer != null)
        {
            // Applies the curves at the container's full length, their end point, before the track
            // is destroyed.
            UpdateTrack(parentContainer.fxLength);
        }

        base.OnDestroy();
    }

    public override void UpdateTrack(float time)
    {
        if (!this.IsActive)
        {
            return;
        }

        base.UpdateTrack(time);

        if (parentContainer.fxLength > 0)
        {
            // For example, time 1.5 with fxLength 3 gives 0.5; the default curves read 0 at every
            // point.
            var normalized = time / parentContainer.fxLength;

            if (RenderGlobals.Instance != null)
            {
                if (baseActive)
                    RenderGlobals.Instance.BloomMixer.SetOverrideChannel(RenderGlobals.OverrideChannel.MOVE, multiplierOverride, contribution.Evaluate(normalized));

                if (additiveActive)
                    RenderGlobals.Instance.BloomMixer.SetOverrideChannel(RenderGlobals.OverrideChannel.HIT, multiplierOverride2, contribution2.Evaluate(normalized));

                if (anotherAdditiveActive)
                    RenderGlobals.Instance.BloomMixer.SetOverrideChannel(RenderGlobals.OverrideChannel.AILMENT, multiplierOverride3, contribution3.Evaluate(normalized));
            }
        }
    }
}
