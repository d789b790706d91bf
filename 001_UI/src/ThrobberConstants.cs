/// <summary>
/// Holds string keys for the throbbers and an input blocker as compile-time constants. Callers can
/// use a shared name for each key rather than repeating the literal.
/// </summary>
public class ThrobberConstants
{
    /// <summary>
    /// Each value is const, so it is copied into the code that uses it at compile time. Changing a
    /// value therefore means rebuilding every assembly that reads it.
    /// </summary>
    public const string THROBBER_INPUT_BLOCKER_KEY = "input_block";
    public const string DEFAULT_THROBBER_KEY = "default_throbber";
    public const string BATTLE_THROBBER_KEY = "battle_throbber";
    public const string SERVER_THROBBER_KEY = "server_throbber";
    public const string TUTORIAL_THROBBER_KEY = "tutorial_throbber";
    public const string HEARTBEAT_THROBBER_KEY = "heartbeat_throbber";
    public const string INVISIBLE_THROBBER_KEY = "invisible_throbber";
    public const string PVP_WAITING_THROBBER_KEY = "pvp_waiting_throbber";
    public const string PVP_RECONNECT_THROBBER_KEY = "pvp_reconnect_throbber";
    public const string PVP_OPP_LEFT_THROBBER_KEY = "pvp_opp_left_throbber";
    public const string PVP_OPP_ENTERED_THROBBER_KEY = "pvp_opp_entered_throbber";
}
