using UnityEngine;
using System;
using Newtonsoft.Json;

#if UNITY_EDITOR
using UnityEditor;
#endif

/// <summary>
/// Track controlling environment lighting overrides.
/// 
/// Has 3 layers for blending, see FXBaseMixer  for more.
/// </summary>
[System.Serializable, ExecuteInEditMode]
public class FXEnvironmentLightingTrack : FXTrack
{
    public bool additiveActive = false;
    public bool anotherAdditiveActive = false;
    public bool baseActive = true;

    public Gradient environmentColorOverride = new Gradient();
    public AnimationCurve multiplierOverride = AnimationCurve.Linear(0, 1, 1, 1);
    public AnimationCurve contribution = AnimationCurve.Linear(0, 0, 1, 0);

    public Gradient environmentColorOverride2 = new Gradient();
    public AnimationCurve multiplierOverride2 = AnimationCurve.Linear(0, 1, 1, 1);
    public AnimationCurve contribution2 = AnimationCurve.Linear(0, 0, 1, 0);

    public Gradient environmentColorOverride3 = new Gradient();
    public AnimationCurve multiplierOverride3 = AnimationCurve.Linear(0, 1, 1, 1);
    public AnimationCurve contribution3 = AnimationCurve.Linear(0, 0, 1, 0);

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

        if (RenderGlobals.Instance && parentContainer.fxLength > 0)
        {
            var normalized = time / parentContainer.fxLength;

            if(baseActive)
                RenderGlobals.Instance.GlobalVertexLightMixer.SetOverrideChannel(RenderGlobals.OverrideChannel.MOVE, environmentColorOverride.Evaluate(normalized), multiplierOverride.Evaluate(normalized), contribution.Evaluate(normalized));

            if (additiveActive)
                RenderGlobals.Instance.GlobalVertexLightMixer.SetOverrideChannel(RenderGlobals.OverrideChannel.HIT, environmentColorOverride2.Evaluate(normalized), multiplierOverride2.Evaluate(normalized), contribution2.Evaluate(normalized));

            if (anotherAdditiveActive)
                RenderGlobals.Instance.GlobalVertexLightMixer.SetOverrideChannel(RenderGlobals.OverrideChannel.AILMENT, environmentColorOverride3.Evaluate(normalized), multiplierOverride3.Evaluate(normalized), contribution3.Evaluate(normalized));
        }
    }
}
