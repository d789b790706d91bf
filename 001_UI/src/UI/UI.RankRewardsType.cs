namespace UI {

	/*
	 * Types of rank rewards popups
	 */
	public enum RankRewardsType {
		/// <summary>
		/// Member order differs from LeaderboardType, so never cast one enum to the other.
		/// </summary>
		RAINBOW_ROAD,
		RainbowRoad = RAINBOW_ROAD,
		PVP
	}

}
