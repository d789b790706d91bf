// Stand-in for the Google Play OBB downloader plug-in (DownloadObbOriginal, DownloadObbExample): off-device the expansion files are already
// present, so mounting/validating succeeds at once and the boot goes on. It talks to the game by message name (SendMessage), as the plug-in does:
// "OpenBootDownloaderOBB" and the progress messages to BootUI's BootScript, "PlaySplashCoroutine" to the Setup component.
using System;
using System.Collections;
using UnityEngine;

public class DownloadObbOriginal : MonoBehaviour
{
    bool _mounting;

    /// <summary>Hands the boot flow to BootScript (its storage-permission popups, then BeginOBBMount); without a BootUI it mounts at once.</summary>
    void Start()
    {
        GameObject boot = GameObject.Find(ObbPlugin.BootUI);
        if (boot != null)
            boot.SendMessage("OpenBootDownloaderOBB", SendMessageOptions.DontRequireReceiver);
        else
            BeginOBBMount();
    }

    public void BeginOBBMount()
    {
        if (_mounting)
            return;
        _mounting = true;
        StartCoroutine(ObbPlugin.FinishAndLaunch());
    }
}

public class DownloadObbExample : MonoBehaviour
{
    bool _launched;

    /// <summary>Checks the downloaded content; here it is always present and valid.</summary>
    public IEnumerator ValidateDLC(bool useCache, Action<bool> callback)
    {
        yield return null;
        callback?.Invoke(true);
    }

    public void KickOffDownload() => LaunchMain();

    public void LaunchMain()
    {
        if (_launched)
            return;
        _launched = true;
        StartCoroutine(ObbPlugin.FinishAndLaunch());
    }
}

static class ObbPlugin
{
    public const string BootUI = "BootUI";

    /// <summary>Reports the one expansion file complete, then starts the game's splash (Setup.PlaySplashCoroutine).</summary>
    public static IEnumerator FinishAndLaunch()
    {
        yield return null;
        GameObject boot = GameObject.Find(BootUI);
        if (boot != null)
            boot.SendMessage("UpdateFileDownloadStatus", 1f, SendMessageOptions.DontRequireReceiver);
        foreach (MonoBehaviour b in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
        {
            if (b.GetType().Name == "Setup")
            {
                b.gameObject.SendMessage("PlaySplashCoroutine", SendMessageOptions.DontRequireReceiver);
                yield break;
            }
        }
        Debug.LogWarning("OBB downloader: no Setup component to start the game");
    }
}
