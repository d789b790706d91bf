/// <summary>
/// Log channels of BELNEZA.Debug. DebugChannelManager keeps one switch per value 0-7, saved as a
/// PlayerPrefs key named after the member ("channel" + name), so the names must not change.
/// </summary>
public enum DebugChannel
{
    DBG_GENERAL = 0,
    Debug = 1,
}
