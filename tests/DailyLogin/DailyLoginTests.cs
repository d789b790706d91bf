using System.Linq;
using BELNEZA.Client;
using Tests.Screens;
using UI;
using Xunit;

namespace Tests.DailyLogin
{
    public class DailyLoginTests : HostStart
    {
        [Fact]
        public void TheLoginOpensTheDailyCalendarNotAStore()
        {
            DailyLoginController daily = Find<DailyLoginController>();

            Assert.NotNull(daily);
            Assert.Null(daily.GetComponent<StoreController>());
            Assert.Equal(GamedataManager.Instance.Gamedata.DailyLoginRewards.Items.Count(day => day.Rewards != null && day.Rewards.Count > 0), daily.CellCount());
        }
    }
}
