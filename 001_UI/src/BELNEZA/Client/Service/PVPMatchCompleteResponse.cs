/*
 * Carries the result of a finished PvP match: trophy change, stars, guild position and score, a
 * rewarded flag, and the raw drop list, which the Drops property turns into consumables.
 */
using BELNEZA.Client.Gamedata;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
namespace BELNEZA.Client.Service
{
    /// <summary>
    /// Pvp match complete response.
    /// </summary>
    [System.Serializable]
    public class PVPMatchCompleteResponse
    {
        [JsonProperty(PropertyName = "match_id")]
        public string match_id;

        [JsonProperty("drops")]
        public List<GamedataKeyValueStringInteger> _drops;

        [JsonProperty("trophy_delta")]
        public int TrophyDelta;

        [JsonProperty("received")]
        public bool DropsRewarded;

        [JsonProperty("stars_received")]
        public int StarsReceived;

        [JsonProperty("guild_pos")]
        public int GuildPosition;

        [JsonProperty("guild_score")]
        public int GuildTotalScore;

        [JsonIgnore]
        public List<IConsumable> Drops
        {
            get
            {
                // Calls the converter on every read, so each access rebuilds the list from _drops;
                // JsonIgnore keeps this property out of the JSON.
                return Consumables.GetRewardConsumables(_drops);
            }
        }
    }
}
