using UnityEngine;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace BELNEZA.Client.Gamedata
{
    /// <summary>
    /// Data for a achievement
    /// </summary>
    public class AchievementData 
    {
		/// <summary>
		/// Id of the achievement
		/// </summary>
        [JsonProperty("id")]
        public string Id;
		
		/// <summary>
		/// Prereq of the achievement
		/// </summary>
		[JsonProperty("prereq")]
		public string Prereq;

		/// <summary>
		/// Scene required for achievement to count
		/// </summary>
        [JsonProperty("scene")]
        public string Scene;

		/// <summary>
		/// Title of the achievement
		/// </summary>
		[JsonProperty("title")]
		public string Title;
		
		/// <summary>
		/// Description of the achievement
		/// </summary>
		[JsonProperty("desc")]
		public string Description;

		/// <summary>
		/// Icon of the achievement checkpoint.
		/// </summary>
		[JsonProperty("icon")]
		public string Icon;

        /// <summary>
        /// Reset frequency if any
        /// </summary>
        [JsonProperty("reset_freq")]
        public string ResetFreq;

		/// <summary>
		/// Conditions for achievement to be met
		/// </summary>
        [JsonProperty("conditions")]
        public Dictionary<string, object> Conditions;

		/// <summary>
		/// List of rewards for completing achievement
		/// </summary>
        [JsonProperty("rewards")]
        public List<GamedataKeyValueStringInteger> _rewards;
        
        /// <summary>
        /// Gets a list of rewards for completing this achievement
        /// </summary>
        public List<IConsumable> Rewards => Consumables.GetRewardConsumables(_rewards);

        /// <summary>
        /// This is the matching achievement id on the Game Center platform service.
        /// </summary>
        [JsonProperty("gamecenter_ref")]
        public string GameCenterRef;

        /// <summary>
        /// This is the matching achievement id on the Google Play platform service.
        /// </summary>
        [JsonProperty("googleplay_ref")]
        public string GooglePlayRef;
    }
}
