using UnityEngine;

/// <summary>
/// Track to override the vignette of the UI camera (the UI-layer twin of FXVignetteTrack) through RenderGlobals.UIVignetteMixer.
/// </summary>
[System.Serializable, ExecuteInEditMode]
public class FXUIVignetteTrack : FXPostEffectsOverrideTrack
{
    protected override RenderGlobals.PostEffectsMixer Mixer
    {
        get { return RenderGlobals.Instance.UIVignetteMixer; }
    }
}
