/*
 * Connects Unity to the Android activity's screen-capture features by calling Java methods on the
 * current UnityPlayer activity through JNI. Each public query or action first calls
 * IsReplaySystemAvailable, which makes its own JNI lookup, so every call crosses into Java at
 * least once. OnCaptureStateChanged takes the overlay state as a numeric string, broadcasts a game
 * event, and on start or stop runs a coroutine that restarts music and ambience over two frames.
 * OVERLAY_STATE holds the numbers that the incoming strings are compared against.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BELNEZA.Events;
using BELNEZA.Keystone.UI;
public class ReplayManager : MonoBehaviour
{
    public static bool showGUI = false;

    public enum OVERLAY_STATE
    {
        SHOWN = 1,
        STARTED = 2,
        STOPPED = 3,
        DISMISSED = 4
    }

    string lastError = string.Empty;

    #region Feature_Availability

    // to see if screen capture is supported on this device
    public static bool IsReplaySystemAvailable()
    {
        // Gets the activity from UnityPlayer's static currentActivity field; if that is null,
        // capture counts as unsupported and false is returned.
        AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
        bool isCaptureSupported = false;
        if (activity != null)
        {
            isCaptureSupported = activity.Call<bool>("IsCaptureSupported");
        }
        return isCaptureSupported;
    }

    #region Only_Android

    public static void StartCaptureIntent() //Android
    {
        if (!IsReplaySystemAvailable())
        {
            return;
        }
        // If the overlay is already open, an alert is shown instead of asking for the capture
        // intent again; both its title and its message come from the same localization key.
        if(IsCaptureOverlayOpen())
        {
            Alert.Config popupConfig = new Alert.Config();
            popupConfig.Title = LocalizationManager.Instance.Localize("ID_BUTTON_RECORDING");
            popupConfig.Message = LocalizationManager.Instance.Localize("ID_BUTTON_RECORDING");
            popupConfig.UILayer = BELNEZA.Keystone.UI.UILayer.POPUP;
            Alert.Show(popupConfig);
        }
        else
        {
            AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            activity.Call("StartCaptureIntent");
        }
     
    }

    static public bool IsCaptureOverlayOpen()
    {
        // Returns false without a second JNI call when capture is unsupported, so callers never
        // ask the activity about an overlay it cannot show.
        if (!IsReplaySystemAvailable())
        {
            return false;
        }
        AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
        bool isCaptureSupported = false;
        if (activity != null)
        {
            isCaptureSupported = activity.Call<bool>("IsCaptureOverlayOpen");
        }
        return isCaptureSupported;
    }


    public void OnCaptureStateChanged(string message)
    {
        // The event is broadcast before the message is parsed, so listeners hear every state
        // change, including SHOWN, DISMISSED and unparsable messages.
        GameEventsManager.Instance.BroadcastMessage("ANDROID_VIDEO_CAPTURE_OVERLAY_STATE_CHANGED");

        int value = 0;
        // If parsing fails, value stays 0, which matches no OVERLAY_STATE, so audio is left alone.
        int.TryParse(message, out value);
        // GetHashCode on an int-backed enum gives its numeric value, so "2" (STARTED) or "3"
        // (STOPPED) starts the routine, while "1" or "4" does not.
        if (value == ReplayManager.OVERLAY_STATE.STARTED.GetHashCode()
            || value == ReplayManager.OVERLAY_STATE.STOPPED.GetHashCode())
        {
            StartCoroutine(ForceAudioRoutine());
         }
    }
    #endregion


    /// <summary>
    /// Exits at once if there is no AudioManager; otherwise it waits one frame, stops music and
    /// ambience, waits another frame, then resumes the last music and ambience tracks.
    /// </summary>
    IEnumerator ForceAudioRoutine()
    {
        if (AudioManager.Instance == null)
            yield break;

        yield return null;

        AudioManager.Instance.ForceStopMusic();
        AudioManager.Instance.ForceStopAmbience();
      
        yield return null;

        AudioManager.Instance.ForceResumeLastMusicAudio();
        AudioManager.Instance.ForceResumeLastAmbienceAudio();
         
    }

    public static void ToggleCamera(bool enable)
    {
        if (!IsReplaySystemAvailable())
        {
            return;
        }
    }

    public static void ToggleMicrophone(bool enable)
    {
        if (!IsReplaySystemAvailable())
        {
            return;
        }
    }

    public static void ResumeBroadcast()
    {
        // The check short-circuits, so IsBroadcasting is only evaluated when the replay system is
        // available.
        if (!IsReplaySystemAvailable() ||
            !IsBroadcasting())
        {
            return;
        }
    }

    public static bool IsRecording()
    {
        if (!IsReplaySystemAvailable())
        {
            return false;
        }
        bool isRecording = false;
        return isRecording;
    }

    public static bool IsBroadcasting()
    {
        if (!IsReplaySystemAvailable())
        {
            return false;
        }
        bool isBroadcasting = false;
        return isBroadcasting;
    }

    public static void StartRecording(bool microphoneEnabled = true)
    {
        if (!IsReplaySystemAvailable())
        {
            return;
        }
    }

    public static void StartBroadcast()
    {
        if (!IsReplaySystemAvailable())
        {
            return;
        }
    }

    public static void StopBroadcast()
    {
        if (!IsReplaySystemAvailable())
        {
            return;
        }
    }

    public static void StopRecording()
    {
        if (!IsReplaySystemAvailable())
        {
            return;
        }
    }

    public void PreviewDismissed(string result)
    {
        // Unmutes audio whatever the result string holds.
        AudioManager.Instance.ToggleMute(false);
    }

    public static bool IsPreviewAvailable()
    {
        if (!IsReplaySystemAvailable())
        {
            return false;
        }
        bool isPreviewAvailable = false;
        return isPreviewAvailable;
    }

    public static void PreviewRecording()
    {
        if (!IsReplaySystemAvailable())
        {
            return;
        }
    }

    public static void DiscardRecording()
    {
        if (!IsReplaySystemAvailable())
        {
            return;
        }
    }

    #endregion
}
