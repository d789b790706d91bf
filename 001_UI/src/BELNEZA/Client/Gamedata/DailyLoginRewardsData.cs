/*
 * One day's entry in the daily login reward table, keyed by day number, listing reward key–value
 * pairs and flagging milestone days.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BELNEZA.Client.Gamedata
{
    #region game data models
    public class DailyLoginRewardsData
    {
        #region serialized members
        /// <summary>
        /// (primary key)
        /// </summary>
        [JsonProperty("day")]
        public int Day;

		[JsonProperty( "daily_reward" )]
		public List<GamedataKeyValueStringInteger> Rewards;
              
        [JsonProperty("milestone_reward")]
        public bool IsMilestoneReward;
        #endregion serialized members
    }
    #endregion game data models
}
