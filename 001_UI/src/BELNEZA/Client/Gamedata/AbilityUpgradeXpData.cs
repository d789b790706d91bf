using UnityEngine;
using Newtonsoft.Json;

namespace BELNEZA.Client.Gamedata
{
    /// <summary>
    /// Data for ability upgrade xp - one entry per row in csv.
    /// </summary>
    public class AbilityUpgradeXpData 
    {
        /// <summary>
        /// Level to modify ownership when you should get the next level.
        /// </summary>
        [JsonProperty("level")]
        public int Level;

        /// <summary>
        /// Gets the xp payout for a common ability based on level
        /// </summary>
        [JsonProperty("upg_xp_com")]
        public int XpCommon;

        /// <summary>
        /// Gets the xp payout for a uncommon ability based on level
        /// </summary>
        [JsonProperty("upg_xp_unc")]
        public int XpUncommon;

        /// <summary>
        /// Gets the xp payout for a rare ability based on level
        /// </summary>
        [JsonProperty("upg_xp_rar")]
        public int XpRare;

        /// <summary>
        /// Gets the xp payout for a epic ability based on level
        /// </summary>
        [JsonProperty("upg_xp_epi")]
        public int XpEpic;

        /// <summary>
        /// Gets the xp payout for a legendary ability based on level
        /// </summary>
        [JsonProperty("upg_xp_leg")]
        public int XpLegendary;
    }
}
