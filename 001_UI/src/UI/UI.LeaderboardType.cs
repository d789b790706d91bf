namespace UI {

	/*
	 * Types of leaderboards 
	 */
	public enum LeaderboardType {
		/// <summary>
		/// Declaration order sets the integer values, so PVP is zero and the default.
		/// </summary>
		PVP,
		RAINBOW_ROAD,
		PLAYOFF
	}

}
