/*
 * Keeps one on/off flag per debug channel in an eight-slot array that Init loads from saved
 * preferences; later toggles change only memory.
 */
using UnityEngine;

public static class DebugChannelManager
{
    private static bool[] channels = new bool[8];

    public static void Init()
    {
        for (int i = 0; i < channels.Length; i++)
        {
            var channel = ((DebugChannel)i);
            // Debug defaults to on only when no preference exists for it, so a saved false still
            // turns it off.
            if (channel == DebugChannel.Debug && !DebugChannelUtility.HasChannelPref(channel))
            {
                //channel Debug is enabled by default
                channels[i] = true;
            }
            else
            {
                channels[i] = DebugChannelUtility.GetChannelPref(channel);
            }
        }
    }

    public static bool ChannelEnabled(DebugChannel index)
    {
        // An enum value of 8 or more would throw IndexOutOfRangeException.
        return channels[(int)index];
    }

    public static void EnableChannel(DebugChannel index)
    {
        channels[(int)index] = true;
    }

    public static void DisableChannel(DebugChannel index)
    {
        channels[(int)index] = false;
    }
}
