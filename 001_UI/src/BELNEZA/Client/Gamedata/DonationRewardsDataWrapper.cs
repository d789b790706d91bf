/*
 * Looks up donation rewards by rarity and converts the SafeInt amounts to int, returning 0 when
 * the rarity has no row.
 */
using Newtonsoft.Json;

namespace BELNEZA.Client.Gamedata
{
    #region data wrappers
    public class DonationRewardsDataWrapper : BaseGameData<DonationRewardsData, int>
    {
        public DonationRewardsDataWrapper()
        {
        }

        public int GetXpRewardForRarity(int rarity)
        {
            DonationRewardsData data = FindByPK(rarity);
            if (data != null)
            {
                // The explicit SafeInt-to-int conversion is needed for the plain int return type.
                return (int)data.DonationXP;
            }

            return 0;
        }

        public int GetCurrencyRewardForRarity(int rarity)
        {
            DonationRewardsData data = FindByPK(rarity);
            if (data != null)
            {
                return (int)data.DonationEssence;
            }

            return 0;
        }
    }
    #endregion data wrappers
}
