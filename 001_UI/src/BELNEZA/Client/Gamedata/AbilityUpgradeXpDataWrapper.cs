using UnityEngine;
using System;
using Newtonsoft.Json;

namespace BELNEZA.Client.Gamedata
{
    ///<summary>
    /// Wrapper for all the data
    /// </summary>
    public class AbilityUpgradeXpDataWrapper : BaseGameData<AbilityUpgradeXpData, Int32>
    {
        /// <summary>
        /// Gets the ability xp rewared based on level and rarity
        /// </summary>
        /// <param name="level">Level.</param>
        /// <param name="rarity">Rarity.</param>
        public int GetXpReward(int level, int rarity)
        {
            // A level with no row pays no xp.
            var upgradeXpData = this.FindByPK(level);
            if (upgradeXpData == null)
            {
                return 0;
            }

            // Unlike the duplicate lookup, a rarity outside 1 to 5 gives zero here rather than the
            // common value.
            switch (rarity)
            {
                case 1:
                    return upgradeXpData.XpCommon;
                case 2:
                    return upgradeXpData.XpUncommon;
                case 3:
                    return upgradeXpData.XpRare;
                case 4:
                    return upgradeXpData.XpEpic;
                case 5:
                    return upgradeXpData.XpLegendary;
                default:
                    return 0;
            }
        }
    }
}
