using UnityEngine;
using Newtonsoft.Json;

namespace BELNEZA.Client.Gamedata
{
    /// <summary>
    /// Data for ability growth by rarity - one entry per row in csv.
    /// </summary>
    public class AbilityGrowthData 
    {
        /// <summary>
        /// Rarity to look up
        /// </summary>
        [JsonProperty("rarity")]
        public int Rarity;

        /// <summary>
        /// weight of the level for calculating power
        /// </summary>
        [JsonProperty("pow_lv_wt")]
        public float PowerWeightLV;

        /// <summary>
        /// weight of the evo for calculating power
        /// </summary>
        [JsonProperty("pow_ev_wt")]
        public float PowerWeightEV;

        /// <summary>
        /// max power for lv=20 and evo and max evo
        /// </summary>
        [JsonProperty("mx_pow")]
        public float MaxPower;

        /// <summary>
        /// min cost to evolve between evos
        /// </summary>
        [JsonProperty("cost_min")]
        public float MinCost;

        /// <summary>
        /// max cost to evolve between evos
        /// </summary>
        [JsonProperty("cost_max")]
        public float MaxCost;

        /// <summary>
        /// Exponent for cost function
        /// </summary>
        [JsonProperty("cost_exp")]
        public float CostExponent;
    }
}
