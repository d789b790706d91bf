/*
 * Holds the per-level essence cost table for abilities, with one cost column per rarity, and
 * answers cost and maximum-level queries from it. Rarity is a number: 2 to 5 pick uncommon to
 * legendary, and any other value, 1 included, falls back to common. Maximum levels are worked out
 * from -1 cost markers on the first MaxLevelForRarity call.
 */
using System;
using UnityEngine;
using String = System.String;
using Newtonsoft.Json;
using JsonFx.Json;

namespace BELNEZA.Client.Gamedata
{
    public class AbilityCostRequirementsDataWrapper : BaseGameData<AbilityCostRequirementsData, Int32>
    {
        public int MaxLevelCommon { get; private set; }
        public int MaxLevelUncommon { get; private set; }
        public int MaxLevelRare { get; private set; }
        public int MaxLevelEpic { get; private set; }
        public int MaxLevelLegendary { get; private set; }
        /// <summary>
        /// Looks up the row by level through FindByPK and returns 0 when no row exists. For
        /// example, level 3 at rarity 4 returns that row's epic cost.
        /// </summary>
        public int RequiredEssenceForLevel(int level, int rarity)
        {
            var model = FindByPK(level);
            if (model == null) return 0;

            switch (rarity)
            {
                case 2:
                    return model.RequiredEssenceUncommon;
                case 3:
                    return model.RequiredEssenceRare;
                case 4:
                    return model.RequiredEssenceEpic;
                case 5:
                    return model.RequiredEssenceLegendary;
                default:
                    return model.RequiredEssenceCommon;
            }
        }
        /// <summary>
        /// A zero common cap is read as not yet computed, so the first call scans Items once and
        /// later calls read the stored caps.
        /// </summary>
        public int MaxLevelForRarity(int rarity)
        {
            if (MaxLevelCommon == 0) SetMaxLevels();

            switch (rarity)
            {
                case 2:
                    return MaxLevelUncommon;
                case 3:
                    return MaxLevelRare;
                case 4:
                    return MaxLevelEpic;
                case 5:
                    return MaxLevelLegendary;
                default:
                    return MaxLevelCommon;
            }
        }
        /// <summary>
        /// Every cap starts at 20. A -1 essence at item index i sets the cap to i - 1, and the first
        /// such row wins; e.g. -1 first at index 16 gives a cap of 15. This depends on Items being
        /// in level order.
        /// </summary>
        void SetMaxLevels()
        {
            // 20 stays as the cap for any rarity whose column has no -1 row.
            MaxLevelCommon = 20;
            MaxLevelUncommon = 20;
            MaxLevelRare = 20;
            MaxLevelEpic = 20;
            MaxLevelLegendary = 20;

            // Walking backwards lets lower indexes overwrite higher ones, which is what makes the
            // first -1 row win.
            for (int i = Items.Count - 1; i >= 0; i--)
            {
                if (Items[i].RequiredEssenceCommon == -1)
                    MaxLevelCommon = i - 1;
                if (Items[i].RequiredEssenceUncommon == -1)
                    MaxLevelUncommon = i - 1;
                if (Items[i].RequiredEssenceRare == -1)
                    MaxLevelRare = i - 1;
                if (Items[i].RequiredEssenceEpic == -1)
                    MaxLevelEpic = i - 1;
                if (Items[i].RequiredEssenceLegendary == -1)
                    MaxLevelLegendary = i - 1;
            }
        }
    }
    
    public class AbilityCostRequirementsData
    {
        [JsonProperty("level")] public Int32 Level;

        [JsonProperty("req_ess_com")] public Int32 RequiredEssenceCommon;

        [JsonProperty("req_ess_unc")] public Int32 RequiredEssenceUncommon;

        [JsonProperty("req_ess_rar")] public Int32 RequiredEssenceRare;

        [JsonProperty("req_ess_epi")] public Int32 RequiredEssenceEpic;

        [JsonProperty("req_ess_leg")] public Int32 RequiredEssenceLegendary;
    }
}
