using UnityEngine;
using Newtonsoft.Json;

namespace BELNEZA.Client.Gamedata
{
    /// <summary>
    /// Data for ability level requirements - one entry per row in csv.
    /// </summary>
    public class AbilityLevelRequirementsData 
    {
        /// <summary>
        /// Level to modify ownership when you should get the next level.
        /// </summary>
        [JsonProperty("level")]
        public int Level;

        /// <summary>
        /// Number of duplicates required for common
        /// </summary>
        [JsonProperty("req_abil_com")]
        public int RequiredDuplicatesCommon;

        /// <summary>
        /// Number of duplicates required for uncommon
        /// </summary>
        [JsonProperty("req_abil_unc")]
        public int RequiredDuplicatesUncommon;

        /// <summary>
        /// Number of duplicates required for rare
        /// </summary>
        [JsonProperty("req_abil_rar")]
        public int RequiredDuplicatesRare;

        /// <summary>
        /// Number of duplicates required for epic
        /// </summary>
        [JsonProperty("req_abil_epi")]
        public int RequiredDuplicatesEpic;

        /// <summary>
        /// Number of duplicates required for legendary
        /// </summary>
        [JsonProperty("req_abil_leg")]
        public int RequiredDuplicatesLegendary;
    }
}
