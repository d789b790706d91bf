using System.Collections.Generic;
using Newtonsoft.Json;

namespace BELNEZA.Client.Gamedata 
{
	/// <summary>
	/// Per-level player data beyond the base experience requirement.
	/// </summary>
	public class PlayerExperienceData : ExperienceData 
	{
		/// <summary>
		/// Player's maxe pve.
		/// </summary>
		[JsonProperty("e_pve_max")]
		public int MaxPVEEnergy;

		/// <summary>
		/// The level up rewards.
		/// </summary>
		[JsonProperty("rewards")]
        public List<GamedataKeyValueStringInteger> LevelUpRewards;

		/// <summary>
		/// New things to unlock on the player level up, 
		/// all denoted as string IDs in the server JSON.
		/// </summary>
		[JsonProperty("unlock")]
		public List<string> UnlockIDs;
	}
}
