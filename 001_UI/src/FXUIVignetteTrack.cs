using UnityEngine;

/// <summary>
/// Track to override the vignette of the UI camera (the UI-layer twin of FXVignetteTrack). While the track plays, RenderGlobals.UIVignetteMixer takes multiplierOverride on the MOVE channel, mixed
/// in by the contribution curve over the container's length.
/// </summary>
[System.Serializable, ExecuteInEditMode]
public class FXUIVignetteTrack : FXTrack
{
    public float multiplierOverride = 100;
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
            RenderGlobals.Instance.UIVignetteMixer.SetOverrideChannel(RenderGlobals.OverrideChannel.MOVE, multiplierOverride, contribution.Evaluate(time / parentContainer.fxLength));
        }
    }

    /// <summary>
    /// The override is let go when the track stops, so the effect does not linger after the FX.
    /// </summary>
    public override void Stop()
    {
        base.Stop();
        if (RenderGlobals.Instance != null)
        {
            RenderGlobals.Instance.UIVignetteMixer.SetOverrideChannel(RenderGlobals.OverrideChannel.MOVE, multiplierOverride, 0f);
        }
    }
}
