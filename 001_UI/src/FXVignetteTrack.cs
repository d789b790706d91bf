using UnityEngine;

/// <summary>
/// Track to override the vignette of the scene camera through RenderGlobals.VignetteMixer.
/// </summary>
[System.Serializable, ExecuteInEditMode]
public class FXVignetteTrack : FXPostEffectsOverrideTrack
{
    protected override RenderGlobals.PostEffectsMixer Mixer
    {
        get { return RenderGlobals.Instance.VignetteMixer; }
    }
}
