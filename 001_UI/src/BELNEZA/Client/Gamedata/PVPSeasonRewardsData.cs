/*
 * Describes one int-keyed season reward row for the level span from Level to LevelTo, with solo
 * and guild rewards as key/integer pairs; each list stays null when its key is absent.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BELNEZA.Client.Gamedata
{
    public class PVPSeasonRewardsDataWrapper : BaseGameData<PVPSeasonRewardsData, int>
    {
    }

    public class PVPSeasonRewardsData
    {
        [JsonProperty("level")]
        public int Level;

        [JsonProperty("level_to")]
        public int LevelTo;

        [JsonProperty("solo_rewards")]
        public List<GamedataKeyValueStringInteger> SoloRewards;

        [JsonProperty("guild_rewards")]
        public List<GamedataKeyValueStringInteger> GuildRewards;
    }
}
