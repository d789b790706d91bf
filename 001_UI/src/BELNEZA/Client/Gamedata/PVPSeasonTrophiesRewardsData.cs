/*
 * Describes one int-keyed season reward row for the trophy span from Trophies to TrophiesTo, with
 * solo and guild rewards as key/integer pairs; each list stays null when its key is absent.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BELNEZA.Client.Gamedata
{
    public class PVPSeasonTrophiesRewardsDataWrapper : BaseGameData<PVPSeasonTrophiesRewardsData, int>
    {
    }

    public class PVPSeasonTrophiesRewardsData
    {
        [JsonProperty("trophies")]
        public int Trophies;

        [JsonProperty("trophies_to")]
        public int TrophiesTo;

        [JsonProperty("solo_rewards")]
        public List<GamedataKeyValueStringInteger> SoloRewards;

        [JsonProperty("guild_rewards")]
        public List<GamedataKeyValueStringInteger> GuildRewards;
    }
}
