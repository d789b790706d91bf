using UnityEngine;

/// <summary>
/// Reads the device's physical screen size in pixels. Constructing it refreshes the static values,
/// which are read on the type.
/// </summary>
public class HardwareScreenMetrics
{
	public static int WidthPixels { get; private set; }
	public static int HeightPixels { get; private set; }

	public HardwareScreenMetrics()
	{
		// The larger side is the width, whatever the current orientation.
		WidthPixels = Mathf.Max(Screen.width, Screen.height);
		HeightPixels = Mathf.Min(Screen.width, Screen.height);
	}
}
