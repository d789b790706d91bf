/*
 * Previews a single FX. Play initializes its assets, sets PLAYING and has the UI controller switch
 * occluding objects on. Stop resets the FX, destroys its assets and returns it to IDLE. It then
 * clears the override mixes on the vertex light, vignette, bloom and distortion mixers and
 * switches the occluders off. Refresh does nothing until isReady is set. After that it samples
 * animClip on the FX's target at the FX's current time before advancing the FX, so the target's
 * pose follows the effect's timeline.
 */
using UnityEngine;

[ExecuteInEditMode]
[System.Serializable]
public class FXPreview : MonoBehaviour
{
    public FX fx;
    public bool isPlaying;
    public bool isReady;
    public AnimationClip animClip;
    public UI.FXUIController FXUIController;
    /// <summary>
    /// Unlike FXMovePreview, destroying this preview leaves the FX object in place and only clears
    /// the mixer overrides.
    /// </summary>
    public void OnDestroy()
    {
        if (RenderGlobals.Instance)
        {
            RenderGlobals.Instance.GlobalVertexLightMixer.ClearOverrideMixes();
            RenderGlobals.Instance.VignetteMixer.ClearOverrideMixes();
            RenderGlobals.Instance.BloomMixer.ClearOverrideMixes();
            RenderGlobals.Instance.DistortionMixer.ClearOverrideMixes();
        }
    }
    public void Play()
    {
        isPlaying = true;
        fx.InitializeAssets();
        fx.SetFXState(FXBase.FXState.PLAYING);
        // The UI controller is optional; without one, the occluding objects are left as they are.
        if(FXUIController!=null)
        {
            FXUIController.ToggleOccludingObjects(true);
        }

     
    }

    public void Stop()
    {
        isPlaying = false;
        fx.Reset();
        fx.DestroyAssets();
        fx.SetFXState(FXBase.FXState.IDLE);
        if (RenderGlobals.Instance)
        {
            RenderGlobals.Instance.GlobalVertexLightMixer.ClearOverrideMixes();
            RenderGlobals.Instance.VignetteMixer.ClearOverrideMixes();
            RenderGlobals.Instance.BloomMixer.ClearOverrideMixes();
            RenderGlobals.Instance.DistortionMixer.ClearOverrideMixes();
        }
        if (FXUIController != null)
        {
            FXUIController.ToggleOccludingObjects(false);
        }
    }

    public void Refresh(float dt)
    {
        if (!isReady)
            return;

        if (animClip != null && fx.targetEntity != null)
        {
            // Samples the pose at the time the FX reports before this call's UpdateState moves it
            // on.
            animClip.SampleAnimation(fx.targetEntity, fx.CurrentTime);
        }

        if (fx != null)
        {
            fx.UpdateState(dt);
        }
    }
}
