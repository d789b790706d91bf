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

        [Fact]
        public void ClosingTheCalendarOpensTheMessageOfTheDayWhoseStoreButtonOpensTheStore()
        {
            DailyLoginController daily = null;
            Assert.True(Pump(() => (daily = Find<DailyLoginController>()) != null), "the login's calendar did not open");
            daily.Close();   // the day not yet claimed: the claim's reveal first, tapped through
            DailyMessageController motd = null;
            Assert.True(Pump(() => { Find<TreasureOpeningController>()?.OnTapScreen(); return (motd = Find<DailyMessageController>()) != null; }), "no message of the day");
            Assert.Null(Find<DailyLoginController>());
            UnityEngine.StandIn.Player.RunFrames(5);
            // The server has no specials: the prism shop is its only page, and the arrows are hidden.
            Assert.True(Get<PrismShopScrollViewController>(motd, "_PrismShopView").gameObject.activeSelf);
            Assert.False(Get<DailyMessageBundleView>(motd, "_BundleView").gameObject.activeSelf);
            Assert.All(Get<UnityEngine.GameObject[]>(motd, "_HideWhenSingleItem"), arrow => Assert.False(arrow.activeSelf));

            motd.GoToStore();
            StoreController store = null;
            Assert.True(Pump(() => (store = Find<StoreController>()) != null), "the store did not open");
            Assert.Equal(StoreController.StoreFilter.Prism, Get<StoreController.StoreFilter>(store, "_filter"));
        }

        static T Get<T>(object target, string field) =>
            (T)target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(target);
    }
}
