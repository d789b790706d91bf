using UnityEngine;

/// <summary>
/// Sits on a boot scene object named after LocalizationManager.GetOfflineErrorDataPath(locale)
/// (e.g. "offline_loc_en") and carries the texts shown before any game data is loaded, such as
/// the boot and connection errors ({"items":[{"id":..,"description":..}]}).
/// </summary>
public class BootOfflineLoc : MonoBehaviour
{
    public TextAsset locData;
}
