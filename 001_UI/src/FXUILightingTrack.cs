using UnityEngine;

/// <summary>
/// Track controlling the lighting of UI-layer characters (the UI twin of FXEnvironmentLightingTrack).
/// It writes RenderGlobals.UIVertexLightMixer on the MOVE channel; like the environment track it
/// also updates while its container is idle.
/// </summary>
[System.Serializable, ExecuteInEditMode]
public class FXUILightingTrack : FXTrack
{
    public Gradient environmentColorOverride = new Gradient();
    public AnimationCurve multiplierOverride = AnimationCurve.Linear(0, 1, 1, 1);
    public AnimationCurve contribution = AnimationCurve.Linear(0, 0, 1, 0);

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

        if (parentContainer != null && parentContainer.fxLength > 0 && RenderGlobals.Instance != null)
        {
            float normalized = time / parentContainer.fxLength;
            RenderGlobals.Instance.UIVertexLightMixer.SetOverrideChannel(RenderGlobals.OverrideChannel.MOVE, environmentColorOverride.Evaluate(normalized), multiplierOverride.Evaluate(normalized), contribution.Evaluate(normalized));
        }
    }
}
