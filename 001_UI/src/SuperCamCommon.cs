/// <summary>
/// Shared definitions of the SuperCam camera-sequence system.
/// </summary>
public static class SuperCamCommon
{
	/// <summary>
	/// The side a camera target belongs to; sequences frame the player's and the opponent's
	/// targets separately.
	/// </summary>
	public enum PlayerTypes
	{
		PLAYER,
		OPPONENT,
	}
}
