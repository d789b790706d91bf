/*
 * Reads configuration constants stored as string key–value rows and returns them as typed values.
 * Each named getter passes a fixed key to one of four helpers (string, int, float or double),
 * which look the row up with FindByPK and parse it. The helpers fall back to a default when the
 * row is missing or does not parse. Some getters then replace a zero or non-positive result with a
 * built-in default, so a missing row and a stored 0 are treated alike. Language support combines
 * the primary language entry with a comma-separated constant.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;

namespace BELNEZA.Client.Gamedata
{
    #region data wrappers
    public class ConstantWrapper : BaseGameData<ConstantData, string>
    {

		/// <summary>
		/// Row key holding the comma-separated extra language codes.
		/// </summary>
		private static string SUPPORTED_LANGUAGES_KEY = "supported_lang";
        /// <summary>
        /// Row key holding a string.Format pattern for a language file name.
        /// </summary>
        private static string SUPPORTED_LANGUAGES_FILE_PATTERN = "supported_lang_file_pattern";
		/// <summary>
		/// Shared list returned when the languages row is absent; callers get this same instance,
		/// so changing it changes later results.
		/// </summary>
		private static List<string> SUPPORTED_DEFAULT = new List<string>() { LocalizationManager.language_abbr[0] };

        /// <summary>
        /// Gets the supported languages based from the constants.json
        /// </summary>
        /// <returns>The supported languages.</returns>
        public List<string> GetSupportedLanguages()
        {
            ConstantData constantData = FindByPK(SUPPORTED_LANGUAGES_KEY);
            if (constantData == null || constantData.Value == null)
                return SUPPORTED_DEFAULT;

            // Starts with the first entry of language_abbr, then the split entries, so a value
            // "de,fr" gives that first entry, "de" and "fr". Splitting does not trim spaces, and
            // an entry equal to the first is kept as well.
            List<string> parseValue = new List<string>();
            parseValue.Add(LocalizationManager.language_abbr[0]);
            parseValue.AddRange(constantData.Value.Split(','));
            return parseValue;
        }

        public string GetSupportedLanguageFile(string language)
        {
            ConstantData constantData = FindByPK(SUPPORTED_LANGUAGES_FILE_PATTERN);
            if (constantData == null || constantData.Value == null)
                return null;

            // The pattern's {0} is replaced by the language, so a pattern "loc_{0}.json" with "fr"
            // gives "loc_fr.json"; a pattern with a malformed placeholder makes string.Format
            // throw.
            return string.Format(constantData.Value, language);
        }

        public double GetEnergyRecoverMinutes()
        {
            // Gives 0 when the row is missing or not a number, since GetDoubleConstant defaults to
            // 0.
            return GetDoubleConstant("energy_recover_minutes");
        }

        public double GetGemToEssencesConversionRate()
        {
            return GetDoubleConstant("essence_conversion");
        }

        public int GetMaxPVPChestSlots()
        {
            // Any result of 0 or below, including a missing row, becomes 4 slots.
            int result = GetIntConstant("max_pvp_chest_slots");
            if ( result <= 0 )
                result = 4;
            return result;
        }

		/// <summary>
		/// Product and item IDs in this group are raw strings with no fallback; an absent key gives
		/// null.
		/// </summary>
		public string GetRevivePotionProductId()
		{
			return GetStringConstant("revive_product_01");
		}
			
        public string GetRevivePotionBundleId()
        {
            return GetStringConstant("revive_product_10");
        }

        public string GetRevivePotionItemId()
        {
            return GetStringConstant("revive_item_id");
        }

        public string GetRainbowRoadRevivePotionItemId()
        {
            return GetStringConstant("rainbow_road_revive");
        }

        public string GetReviveUpsellProductId()
        {
            return GetStringConstant("revive_upsell_product");
        }
        public string GetPVERefillItemId()
        {
            return GetStringConstant("energy_pve_refill_item_id");
        }
        public string GetPVERefillProductId()
        {
            return GetStringConstant("energy_pve_refill_upsell_product");
        }


		/// <summary>
		/// FTE IDs come back null when the key is absent, because GetStringConstant has no default.
		/// </summary>
		public string GetFinalFTEID()
		{
			return GetStringConstant ("final_fte_id");
		}

		public string GetGachaPullFTEID()
		{
			return GetStringConstant ("fte_gacha_pull_id");
		}

		public string GetCompanionUnlockFTEID()
		{
			return GetStringConstant ("fte_companion_unlock_id");
		}

        public string GetPVPNameFTEID()
        {
            return GetStringConstant("fte_pvpname_id");
        }

        public string GetGemcraftingFTEGem()
        {
            return GetStringConstant("fte_gemcrafting_gem");
        }

        public string GetPVPBattleLoadingTooltip()
        {
            return GetStringConstant("tooltip_pvp_battle_loading");
        }

		public string GetNormalBattleLoadingTooltip()
		{
			return GetStringConstant("tooltip_normal_battle_loading");
		}

        /// <summary>
        /// Returned as a raw int flag; a missing or unparsable row reads as 0.
        /// </summary>
        public int GetTranslationEnabled()
        {
            return GetIntConstant("translation_enable");
        }
        public int GetChatEnabled()
        {
            return GetIntConstant("chat_enable");
        }

		public int GetPVPTrophyRewardsEnabled()
		{
			return GetIntConstant("pvp_trophy_rewards_enable");
		}

		public string GetPVPChestTokenId()
		{
			return GetStringConstant("PVP_CHEST_TIMER_TOKEN_ID");
		}

		public string GetStarChestTokenId()
		{
			return GetStringConstant("PVP_STAR_TIMER_TOKEN_ID");
		}

        public string GetPVPStarChestRecipe()
        {
            return GetStringConstant("pvp_star_chest_recipe");
        }

        public string GetFreeTreeSub()
        {
            return GetStringConstant("free_tree_subscription_product_id");
        }

        public string GetPaidTreeSub()
        {
            return GetStringConstant("paid_tree_subscription_product_id");
        }

        public string GetPVPChestRecipePrefix()
        {
            return GetStringConstant("pvp_chest_recipes_prefix");
        }

        public int GetStarChestRequiredCount()
        {
            return GetIntConstant("pvp_star_chest_required_count");
        }

        public int GetMaxChatMessageLength()
        {
            return GetIntConstant("max_chat_message_length");
        }

        public int GetFBMaxChatMessageLength()
        {
            return GetIntConstant("fb_max_chat_message_length");
        }

        public int GetGuildCreationEssenceCost()
        {
            return GetIntConstant("guild_essence_create_cost");
        }


        /// <summary>
        /// Returns only the pattern text; a missing row yields null.
        /// </summary>
        public string GetGuildNameRegexExpression()
        {
            return GetStringConstant("guild_regex_csharp");
        }

        public string GetUsernameRegexExpression()
        {
            return GetStringConstant("nickname_regex_csharp");
        }

        public string GetCardDonationTimerTokenId()
        {
            return GetStringConstant("DONATION_TIMER_TOKEN_ID");
        }

        public int GetDonationRequestHighestRarity()
        {
            return GetIntConstant("donation_request_highest_rarity");
        }

        public int GetUsernameMinLength()
        {
            return GetIntConstant("nickname_min_length");
        }

        public int GetUsernameMaxLength()
        {
            return GetIntConstant("nickname_max_length");
        }

        public int GetGuildNameMinLength()
        {
            return GetIntConstant("guild_min_name_size");
        }

        public int GetGuildNameMaxLength()
        {
            return GetIntConstant("guild_max_name_size");
        }

        public int GetPVPMatchSendAsyncTimeoutSeconds()
        {
            // A value of zero or below, including a missing row, falls back to 40 seconds.
            int result = GetIntConstant("match_request_max_timeout_seconds");
            if (result <= 0)
                result = 40;
            return result;
        }

        public int GetPVPFriendlyBattleTimeout()
        {
            // Same rule as the match timeout, with a 60-second fallback.
            int result = GetIntConstant("friendly_match_request_max_timeout_seconds");
            if (result <= 0)
                result = 60;
            return result;
        }

        public int GetPrismShopBuyMultipleAmount()
        {
            // Only an exact 0 is replaced (by 10), so a negative stored value passes through; the
            // discount, RMA and heartbeat getters below follow the same rule.
            int result = GetIntConstant("prism_shop_multi_qty");
            if (result == 0)
                result = 10;
            return result;
        }
        public int GetPrismShopBuyMultipleDiscount()
        {
            int result = GetIntConstant("prism_shop_multi_discount_percentage");
            if (result == 0)
                result = 30;
            return result;
        }

        public int GetRMATimerAmount()
        {
            int result = GetIntConstant("rma_timer");
            if (result == 0)
                result = 24;
            return result;
        }

        public int GetRMALevelRequirement()
        {
            int result = GetIntConstant("rma_lvl_req");
            if (result == 0)
                result = 6;
            return result;
        }

        public bool IsRMAEnabled()
        {
            int result = GetIntConstant("rma_enabled");
            // Any positive value enables the feature; 0, a negative value, a missing row or an
            // unparsable value disables it.
            return result > 0 ? true : false;
        }

        public int GetHeartbeatTimeout()
        {
            int result = GetIntConstant("heartbeat_timeout");
            // Falls back to 90 when the row is missing, unparsable or 0.
            if (result == 0)
                result = 90;
            return result;
        }


        public string GetStringConstant(string key)
        {
            // No parsing and no fallback: a missing row gives null, and a present row with a null
            // Value also gives null.
            ConstantData data = FindByPK(key);
            if (data == null)
            {
                return null;
            }

			string result = data.Value;

            return result;
        }
        public int GetIntConstant(string key, int defaultValue = 0)
        {
            ConstantData data = FindByPK(key);
            if (data == null)
            {
                return defaultValue;
            }
            string valueString = data.Value;

            int result = defaultValue;
            // Uses the current culture's integer rules, unlike the float and double helpers. A
            // failed TryParse writes 0 into result, so defaultValue must be restored; without
            // that, "12a" with default 5 would return 0 instead of 5.
            if (!Int32.TryParse(valueString, out result))
            {
                result = defaultValue;
            }
            return result;
        }

        public float GetFloatConstant(string key, float defaultValue = 0f)
        {
            ConstantData data = FindByPK(key);
            if (data == null)
            {
                return defaultValue;
            }
            string valueString = data.Value;
            float result = defaultValue;
            // Parses with the invariant culture, so a decimal point is expected whatever the device
            // locale.
            if (!float.TryParse(valueString, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out result))
            {
                // Restoring is needed because a failed TryParse leaves result at 0, not at the
                // default.
                result = defaultValue;
            }
            return result;
        }

        public double GetDoubleConstant(string key, double defaultValue = 0)
        {
            ConstantData data = FindByPK(key);
            if (data == null)
            {
                return defaultValue;
            }
            string valueString = data.Value;
            double result = defaultValue;
            // Same invariant-culture parsing as the float version; missing or bad values give
            // defaultValue.
            if (!double.TryParse(valueString, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out result))
            {
                result = defaultValue;
            }
            return result;
        }
    }
    #endregion data wrappers
}
