using UnityEngine;

/// <summary>
/// Reads facts about the Android device through the Java side.
/// </summary>
public static class AndroidHelper
{
	/// <summary>
	/// The device's API level (android.os.Build.VERSION.SDK_INT); 0 where the Java side does not answer.
	/// </summary>
	public static int getSDKInt()
	{
		AndroidJavaClass version = new AndroidJavaClass("android.os.Build$VERSION");
		return version.GetStatic<int>("SDK_INT");
	}
}
