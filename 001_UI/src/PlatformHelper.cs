using UnityEngine;

/// <summary>
/// Settings that depend on the platform the game runs on, applied once by Setup at start.
/// </summary>
public static class PlatformHelper
{
    public static void Initialize()
    {
        // The game is laid out for landscape only.
        Screen.autorotateToPortrait = false;
        // Phones pause with the app; desktop builds keep running (and their connection alive) when
        // the window loses focus.
        Application.runInBackground = !Application.isMobilePlatform;
        Debug.Log("PlatformHelper: " + Application.platform + (Application.isMobilePlatform ? " (mobile)" : string.Empty));
    }
}
