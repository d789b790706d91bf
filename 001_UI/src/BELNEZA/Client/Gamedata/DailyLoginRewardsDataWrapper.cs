/*
 * Looks up daily login reward rows by integer day, returning whatever FindByPK gives for that day.
 */
using Newtonsoft.Json;

namespace BELNEZA.Client.Gamedata
{
    #region data wrappers
    public class DailyLoginRewardsDataWrapper : BaseGameData<DailyLoginRewardsData, int>
    {
        public DailyLoginRewardsData GetRewardDataForDay(int day)
        {
            DailyLoginRewardsData data = FindByPK(day);

            return data;
        }
    }
    #endregion data wrappers
}
