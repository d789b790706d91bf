/*
 * Saves a per-channel on/off flag in PlayerPrefs as 1 or 0 under "channel" plus the enum member
 * name, for example "channelDBG_GENERAL". A channel that was never saved reads as off, and
 * renaming a member loses its saved flag.
 */
using UnityEngine;

public static class DebugChannelUtility
{
	public static string FormatChannelPref(DebugChannel c)
	{
		return "channel" + c.ToString();
	}
	
	public static bool HasChannelPref(DebugChannel c)
	{
		return PlayerPrefs.HasKey(DebugChannelUtility.FormatChannelPref(c));
	}
	
	public static bool GetChannelPref(DebugChannel c)
	{
		if(HasChannelPref(c) == false)
			return false;
		
		return (PlayerPrefs.GetInt(DebugChannelUtility.FormatChannelPref(c)) != 0);
	}
	
	public static void SetChannelPref(DebugChannel c, bool v)
	{
		PlayerPrefs.SetInt(DebugChannelUtility.FormatChannelPref(c), v ? 1 : 0);
	}
}
