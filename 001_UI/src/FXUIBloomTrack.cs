using UnityEngine;

/// <summary>
/// Track to override the bloom of the UI camera (the UI-layer twin of FXBloomTrack) through RenderGlobals.UIBloomMixer.
/// </summary>
[System.Serializable, ExecuteInEditMode]
public class FXUIBloomTrack : FXPostEffectsOverrideTrack
{
    protected override RenderGlobals.PostEffectsMixer Mixer
    {
        get { return RenderGlobals.Instance.UIBloomMixer; }
    }
}
