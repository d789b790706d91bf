/*
 * Describes one gem from JSON and exposes it through IConsumable for display and inventory code.
 * Stat and cost numbers are SafeInt values read through SafeIntJsonConverter and cast to int when
 * returned. Names and descriptions are localization keys resolved by LocalizationManager.
 * GetStatsText turns the non-zero stats into display lines.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using BELNEZA.Keystone;

namespace BELNEZA.Client.Gamedata
{
    public class GemData : IConsumable
    {
        [JsonProperty("id")]
        public string ID;

        [JsonProperty("fid")]
        public string FriendlyName;

        [JsonProperty("did")]
        public string Description;

        [JsonProperty("type")]
        public string Type;

        [JsonProperty("tier")]
		[JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt Tier;

        [JsonProperty("hp")]
		[JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt Health;

        [JsonProperty("str")]
		[JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt Strength;

        [JsonProperty("def")]
		[JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt Defense;

        [JsonProperty("eva")]
		[JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt Evasion;

        [JsonProperty("luk")]
		[JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt Luck;

        [JsonProperty("init")]
		[JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt Initiative;

        [JsonProperty("req_level")]
		[JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt RequiredLevel;

        [JsonProperty("upcost")]
		[JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt Upcost;

        /// <summary>
        /// Each entry pairs an item id key with a count that GetValue parses from the JSON string,
        /// falling back to 0.
        /// </summary>
        [JsonProperty("req_items")]
        public List<GamedataKeyValueStringInteger> RequiredItems;

        [JsonProperty("sell_value")]
		[JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt SellValue;

        [JsonProperty("socket_cost")]
		[JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt SocketCost;

        [JsonProperty("remove_cost")]
		[JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt RemoveCost;

        /// <summary>
        /// Has no JsonProperty attribute and defaults to 1, which is what GetQuantity returns.
        /// </summary>
        public int _quantity = 1;
        
        public string GetID()
        {
            return ID;
        }

        public Consumables.Types ConsumableType()
        {
            return Consumables.Types.Gem;
        }

        /// <summary>
        /// Two to the power of Tier minus one, truncated: tier 1 gives 1 and tier 3 gives 4, while
        /// tier 0 gives 0.5, which casts to 0.
        /// </summary>
        public int GetCommonGemQuantity ()
        {
            return (int)Mathf.Pow(2, (int) Tier - 1);
        }

        /// <summary>
        /// The resource path is built from the id alone, e.g. ID g1 gives
        /// UI/CommonIcons/Gems/icon_g1.
        /// </summary>
        public string GetIcon ()
        {
            return "UI/CommonIcons/Gems/icon_" + ID;
        }

        public int GetQuantity()
        {
            return _quantity;
        }

        public string GetLocalizedName()
        {
            return LocalizationManager.Instance.Localize(FriendlyName);
        }

        public string GetLocalizedDescription()
        {
            return LocalizationManager.Instance.Localize(Description);
        }

        public int GetSellValue()
        {
            return (int)SellValue;
        }
        
        /// <summary>
        /// Appends one "Label: value" line per non-zero stat, each ending in a newline, and shows
        /// Luck as Crit Rate. Returns an empty string when all six stats are zero. The labels are
        /// fixed English text and are not localized.
        /// </summary>
        public string GetStatsText()
        {
            string statsText = string.Empty;
            if (Health != 0)
            {
                statsText += "Health: " + Health.ToString() + "\n";
            }

            if (Strength != 0)
            {
                statsText += "Strength: " + Strength.ToString() + "\n";
            }

            if (Defense != 0)
            {
                statsText += "Defense: " + Defense.ToString() + "\n";
            }

            if (Evasion != 0)
            {
                statsText += "Evasion: " + Evasion.ToString() + "\n";
            }

            if (Luck != 0)
            {
                statsText += "Crit Rate: " + Luck.ToString() + "\n";
            }

            if (Initiative != 0)
            {
                statsText += "Initiative: " + Initiative.ToString() + "\n";
            }

            return statsText;
        }
    }
}
