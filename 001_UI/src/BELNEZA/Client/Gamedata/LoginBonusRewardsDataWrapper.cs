/*
 * Holds login bonus tiers, each a required day count with key/value rewards, and finds the tier
 * for an exact count or the next one above it. Both searches scan Items in list order and return
 * null when Items is null or nothing matches.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace BELNEZA.Client.Gamedata
{
    public class LoginBonusRewardsDataWrapper : BaseGameData<LoginBonusRewardsData, int>
    {
        public LoginBonusRewardsData GetBonusRewardForCount(int days)
        {   
            LoginBonusRewardsData rewardsData = null; 

            if (Items != null)
            {
                foreach (LoginBonusRewardsData item in Items)
                {
                    if (days == item.RequiredDays)
                    {
                        rewardsData = item;
                        break;
                    }
                }
            }

            return rewardsData;

        }

        /// <summary>
        /// Returns the first entry whose RequiredDays exceeds days, so the result is the next
        /// milestone only if Items is sorted ascending: with 3, 7 and 14 and days 7, it gives 14.
        /// </summary>
        public LoginBonusRewardsData GetNextBonusReward(int days)
        {
            LoginBonusRewardsData rewardsData = null;


            if (Items != null)
            {
                foreach (LoginBonusRewardsData item in Items)
                {
                    if (days < item.RequiredDays)
                    {
                        rewardsData = item;
                        break;
                    }
                }
            }

            return rewardsData;

        }
    }

    public class LoginBonusRewardsData
    {
        [JsonProperty("required_days")]
        public int RequiredDays;

        [JsonProperty("login_bonus")]
        public List<GamedataKeyValueStringInteger> Rewards;
    }
}
