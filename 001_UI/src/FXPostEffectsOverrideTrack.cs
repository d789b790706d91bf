using UnityEngine;

/// <summary>
/// Track to override one post effect of RenderGlobals. While the track plays, its Mixer takes multiplierOverride on the
/// MOVE channel, mixed in by the contribution curve over the container's length.
/// </summary>
[System.Serializable, ExecuteInEditMode]
public abstract class FXPostEffectsOverrideTrack : FXTrack
{
    /// <summary>
    /// The mixer this track drives; read only while RenderGlobals.Instance exists.
    /// </summary>
    protected abstract RenderGlobals.PostEffectsMixer Mixer { get; }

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
            Mixer.SetOverrideChannel(RenderGlobals.OverrideChannel.MOVE, multiplierOverride, contribution.Evaluate(time / parentContainer.fxLength));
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
            Mixer.SetOverrideChannel(RenderGlobals.OverrideChannel.MOVE, multiplierOverride, 0f);
        }
    }
}
