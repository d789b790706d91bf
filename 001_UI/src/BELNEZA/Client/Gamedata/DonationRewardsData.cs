/*
 * One row per donated card rarity, holding the XP and essence granted for that rarity; both
 * amounts are read as SafeInt through SafeIntJsonConverter.
 */
using Newtonsoft.Json;
using BELNEZA.Keystone;

namespace BELNEZA.Client.Gamedata
{
    #region game data models
    public class DonationRewardsData
    {
        #region serialized members
        /// <summary>
        /// (primary key)
        /// </summary>
        [JsonProperty("donation_rarity")]
        public int DonationRarity;

        [JsonProperty("donation_xp")]
        [JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt DonationXP;

        [JsonProperty("donation_essence")]
        [JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt DonationEssence;

        #endregion serialized members
    }
    #endregion game data models

}
