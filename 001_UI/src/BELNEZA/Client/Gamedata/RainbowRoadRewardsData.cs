/*
 * Describes one int-keyed row giving one integer solo reward and one integer guild reward for the
 * level span from Level to LevelTo.
 */
using Newtonsoft.Json;

namespace BELNEZA.Client.Gamedata
{
    public class RainbowRoadRewardsDataWrapper : BaseGameData<RainbowRoadRewardsData, int>
    {
    }

    public class RainbowRoadRewardsData
    {
        [JsonProperty("level")]
        public int Level;

        [JsonProperty("level_to")]
        public int LevelTo;

        [JsonProperty("solo_prism_reward")]
        public int SoloReward;

        [JsonProperty("guild_prism_reward")]
        public int GuildReward;
    }
}
