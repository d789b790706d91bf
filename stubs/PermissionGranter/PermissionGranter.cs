// Stand-in for the "Android Permission Granter" plug-in: off-device every permission is granted; the answer comes back on the next frame, as the Java side's does.
using System;
using UnityEngine.StandIn;

public static class PermissionGranter
{
    public enum AndroidPermission { WRITE_STORAGE }

    public static Action<bool> PermissionRequestCallback;

    public static void GrantPermission(AndroidPermission permission) => Player.Post(() => PermissionRequestCallback?.Invoke(true));

    public static void OpenAppSettings() { }
}
