using System.Collections.Generic;
using System.Linq;
using Tests.Screens;
using UI;
using Xunit;

namespace Tests.DailyLogin
{
    public class DailyLoginTests : HostStart
    {
        [Fact]
        public void TheLoginsCalendarClaimsTheDaysRewardAndRevealsIt()
        {
            DailyLoginController daily = null;
            Assert.True(Pump(() => (daily = Find<DailyLoginController>()) != null), "the login's calendar did not open");
            Assert.Null(daily.GetComponent<StoreController>());

            daily.OnClaimReward();

            TreasureOpeningController opening = null;
            Assert.True(Pump(() => (opening = Find<TreasureOpeningController>()) != null), "the day's reward is not revealed");
            var shown = (List<TreasureSummaryController.TreasureConfig>)typeof(TreasureOpeningController)
                .GetField("_treasures", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(opening);
            Assert.NotEmpty(shown);
        }
    }
}
