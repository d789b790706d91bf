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
        public void ClosingTheCalendarOpensTheMessageOfTheDayWhoseSpecialOffersTheUpsellAndWhoseStoreButtonOpensTheStore()
        {
            DailyLoginController daily = null;
            Assert.True(Pump(() => (daily = Find<DailyLoginController>()) != null), "the login's calendar did not open");
            daily.Close();   // the day not yet claimed: the claim's reveal first, tapped through
            DailyMessageController motd = null;
            Assert.True(Pump(() => { Find<TreasureOpeningController>()?.OnTapScreen(); return (motd = Find<DailyMessageController>()) != null; }), "no message of the day");
            Assert.Null(Find<DailyLoginController>());
            UnityEngine.StandIn.Player.RunFrames(5);
            // The server's one special comes first, then the prism shop: the arrows are shown.
            var bundle = Get<DailyMessageBundleView>(motd, "_BundleView");
            Assert.True(bundle.gameObject.activeSelf);
            Assert.False(Get<PrismShopScrollViewController>(motd, "_PrismShopView").gameObject.activeSelf);
            Assert.All(Get<UnityEngine.GameObject[]>(motd, "_HideWhenSingleItem"), arrow => Assert.True(arrow.activeSelf));

            // A new player's 100 gems are short of the bundle's 150: its checkout's buy offers the gems' upsell, and nothing is paid.
            bundle.BuyCurrentProduct();
            StoreBundleInfoController checkout = null;
            Assert.True(Pump(() => (checkout = Find<StoreBundleInfoController>()) != null), "the bundle's checkout did not open");
            checkout.OnClickBuy();
            UpsellPopupController upsell = null;
            Assert.True(Pump(() => (upsell = Find<UpsellPopupController>()) != null), "the upsell was not offered");
            Assert.True(upsell.GoToStorePopup.gameObject.activeSelf);
            Assert.Equal(100, Server.State.Player.Premium);
            upsell.Close();
            checkout.Close();

            motd.NextItem();
            Assert.True(Get<PrismShopScrollViewController>(motd, "_PrismShopView").gameObject.activeSelf);
            motd.GoToStore();
            StoreController store = null;
            Assert.True(Pump(() => (store = Find<StoreController>()) != null), "the store did not open");
            Assert.Equal(StoreController.StoreFilter.Prism, Get<StoreController.StoreFilter>(store, "_filter"));
        }

        static T Get<T>(object target, string field) =>
            (T)target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(target);
    }
}
