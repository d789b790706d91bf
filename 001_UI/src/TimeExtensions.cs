using System;
using System.Collections.Generic;

/// <summary>
/// Formatting of countdowns and durations for the UI.
/// </summary>
public static class TimeExtensions
{
	/// <summary>
	/// Largest units first, skipping leading zero units, e.g. 1d 4h, 2h 5m or 45s. At most maxUnits
	/// units are shown (0 or less shows all); a negative span shows 0s.
	/// </summary>
	public static string GetFormattedTime(this TimeSpan time, int maxUnits = 2)
	{
		if (time.TotalSeconds < 1)
		{
			return "0s";
		}

		int[] values = { (int)time.TotalDays, time.Hours, time.Minutes, time.Seconds };
		string[] suffixes = { "d", "h", "m", "s" };
		List<string> parts = new List<string>();
		for (int i = 0; i < values.Length; i++)
		{
			if (values[i] == 0 && parts.Count == 0)
			{
				continue;
			}
			if (maxUnits > 0 && parts.Count >= maxUnits)
			{
				break;
			}
			parts.Add(values[i] + suffixes[i]);
		}
		return string.Join(" ", parts.ToArray());
	}
}
