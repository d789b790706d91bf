/*
 * Previews a Move in the editor or at runtime. Play initializes the move's assets and sets it to
 * PLAYING. Refresh advances it by a caller-given delta only once isReady is set. Stop halts the
 * move, destroys its assets and returns it to IDLE. Stop and OnDestroy both clear the override
 * mixes on the vertex light, vignette, bloom and distortion mixers, so the preview's screen
 * settings do not carry over.
 */
using UnityEngine;

[ExecuteInEditMode]
[System.Serializable]
public class FXMovePreview : MonoBehaviour
{
    public enum PreviewTarget
    {
        SINGLE,
        ALL,
    }

    public Move move;
    public PreviewTarget previewTarget;
    public bool isPlaying;
    public bool isReady;

    public void OnDestroy()
    {
        // Tested through Unity's bool conversion, so a destroyed RenderGlobals also skips the
        // clears.
        if(RenderGlobals.Instance)
        {
            RenderGlobals.Instance.GlobalVertexLightMixer.ClearOverrideMixes();
            RenderGlobals.Instance.VignetteMixer.ClearOverrideMixes();
            RenderGlobals.Instance.BloomMixer.ClearOverrideMixes();
            RenderGlobals.Instance.DistortionMixer.ClearOverrideMixes();
        }
        if (move != null)
        {
            // DestroyImmediate works outside play mode, where this ExecuteInEditMode component
            // also runs.
            DestroyImmediate(move.gameObject);
        }
    }
    public void Play()
    {
        isPlaying = true;
        move.InitializeAssets();
        move.SetFXState(FXBase.FXState.PLAYING);

   
    }

    public void Stop()
    {
        isPlaying = false;
        move.Stop();
        move.DestroyAssets();
        move.SetFXState(FXBase.FXState.IDLE);
        if (RenderGlobals.Instance)
        {
            RenderGlobals.Instance.GlobalVertexLightMixer.ClearOverrideMixes();
            RenderGlobals.Instance.VignetteMixer.ClearOverrideMixes();
            RenderGlobals.Instance.BloomMixer.ClearOverrideMixes();
            RenderGlobals.Instance.DistortionMixer.ClearOverrideMixes();
        }
    }

    public void Refresh(float dt)
    {
        if (!isReady)
            return;

        if (move != null)
        {
            move.UpdateState(dt);
        }
    }
}
