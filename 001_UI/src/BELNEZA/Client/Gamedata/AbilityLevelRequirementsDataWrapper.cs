using UnityEngine;
using System;
using Newtonsoft.Json;

namespace BELNEZA.Client.Gamedata
{
    ///<summary>
    /// Wrapper for all the data
    /// </summary>
    public class AbilityLevelRequirementsDataWrapper : BaseGameData<AbilityLevelRequirementsData, Int32>
    {
        /// <summary>
        /// Max level for common abilities to upgrade
        /// </summary>
        public int MaxLevelCommon { get; private set; }

        /// <summary>
        /// Max level for uncommon abilities to upgrade
        /// </summary>
        public int MaxLevelUncommon { get; private set; }

        /// <summary>
        /// Max level for rare abilities to upgrade
        /// </summary>
        public int MaxLevelRare { get; private set; }

        /// <summary>
        /// Max level for epic abilities to upgrade
        /// </summary>
        public int MaxLevelEpic { get; private set; }

        /// <summary>
        /// Max level for legendary abilities to upgrade
        /// </summary>
        public int MaxLevelLegendary { get; private set; }

        /// <summary>
        /// Gets the required duplicates for this level and rarity.
        /// </summary>
        public int RequiredDuplicatesForLevel(int level, int rarity)
        {
            // A level with no row requires no duplicates.
            var abilityLevelRequiremnts = FindByPK(level);
            if (abilityLevelRequiremnts == null)
            {
                return 0;
            }

            // Rarities 2 to 5 map to their own column. Any other rarity reads the common column.
            switch (rarity)
            {
                case 2:
                    return abilityLevelRequiremnts.RequiredDuplicatesUncommon;
                case 3:
                    return abilityLevelRequiremnts.RequiredDuplicatesRare;
                case 4:
                    return abilityLevelRequiremnts.RequiredDuplicatesEpic;
                case 5:
                    return abilityLevelRequiremnts.RequiredDuplicatesLegendary;
                default:
                    return abilityLevelRequiremnts.RequiredDuplicatesCommon;
            }
        }

        /// <summary>
        /// Returns the max level for an ability given a rarity
        /// </summary>
        public int MaxLevelForRarity(int rarity)
		{
            // A MaxLevelCommon of zero means the levels have not been worked out yet, so they are
            // computed on first use from the loaded Items.
            if (MaxLevelCommon == 0)
            {
                SetMaxLevels();
            }

            // Rarities 2 to 5 pick their own tier. Any other value, including 1, falls back to
            // common.
            switch(rarity)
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
        /// Every rarity defaults to 20 when its column never holds a -1.
        /// </summary>
        private void SetMaxLevels()
        {
            MaxLevelCommon = 20;
            MaxLevelUncommon = 20;
            MaxLevelRare = 20;
            MaxLevelEpic = 20;
            MaxLevelLegendary = 20;

            bool setCommon = false, setUncommon = false, 
                setRare = false, setEpic = false, setLegendary = false;

            // The first -1 row in a rarity's column marks the level just past the cap, and the cap
            // is stored as that row's index minus one. For example, a -1 at index 16 gives a max
            // level of 15. The cap comes from the row's position in Items, not from its Level
            // field.
            for (int i = 0; i < Items.Count; i++)
            {
                // all of the -1 values need to be the last level of the list, thus the level
                // needs to be set one below that level. Once the level is set, it should not be set again
                // in case other data has -1 values at a higher lv than existing data (here be dragons).
                if (Items[i].RequiredDuplicatesCommon == -1 && !setCommon)
                {
                    MaxLevelCommon = i - 1;
                    setCommon = true;
                }
                if (Items[i].RequiredDuplicatesUncommon == -1 && !setUncommon)
                {
                    MaxLevelUncommon = i - 1;
                    setUncommon = true;
                }
                if (Items[i].RequiredDuplicatesRare == -1 && !setRare)
                {
                    MaxLevelRare = i - 1;
                    setRare = true;
                }
                if (Items[i].RequiredDuplicatesEpic == -1 && !setEpic)
                {
                    MaxLevelEpic = i - 1;
                    setEpic = true;
                }
                if (Items[i].RequiredDuplicatesLegendary == -1 && !setLegendary)
                {
                    MaxLevelLegendary = i - 1;
                    setLegendary = true;
                }
            }
        }
    }
}
