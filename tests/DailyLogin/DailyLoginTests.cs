/*
 * Plays the first day's login screens through their UI controllers: the login calendar, the
 * claim's treasure reveal, the message of the day with its bundle, prism shop and free boxes, then
 * the store, the gacha summary, the hub and the mailbox. Each step acts on a found controller,
 * then waits with Pump until the next screen's controller appears, and fails with its message if
 * it never does. Private fields are read by reflection through Get. Server.State is read under its
 * lock, and Held sums a card or gem's copies there so drops can be checked against what the server
 * credited.
 */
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
            // The calendar's object carries no StoreController, so the claim below is made on the
            // calendar itself and not on a store screen.
            Assert.Null(daily.GetComponent<StoreController>());

            daily.OnClaimReward();

            TreasureOpeningController opening = null;
            Assert.True(Pump(() => (opening = Find<TreasureOpeningController>()) != null), "the day's reward is not revealed");
            // _treasures is private. Reading it by reflection checks that the reveal was handed at
            // least one reward, not just that its screen opened.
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
            // Each pass taps any open reveal, which closes the unclaimed day's reveal so the
            // message of the day can follow. The ?. skips the tap when no reveal is up.
            Assert.True(Pump(() => { Find<TreasureOpeningController>()?.OnTapScreen(); return (motd = Find<DailyMessageController>()) != null; }), "no message of the day");
            Assert.Null(Find<DailyLoginController>());
            // Five frames run before the views' active states are read below.
            UnityEngine.StandIn.Player.RunFrames(5);
            // The server's one special comes first, then the prism shop: the arrows are shown.
            var bundle = Get<DailyMessageBundleView>(motd, "_BundleView");
            Assert.True(bundle.gameObject.activeSelf);
            Assert.False(Get<PrismShopScrollViewController>(motd, "_PrismShopView").gameObject.activeSelf);
            // _HideWhenSingleItem holds the page arrows. All of them active means the message
            // offers more than one page.
            Assert.All(Get<UnityEngine.GameObject[]>(motd, "_HideWhenSingleItem"), arrow => Assert.True(arrow.activeSelf));

            // A new player's 100 gems are short of the bundle's 150: its checkout's buy offers the gems' upsell, and nothing is paid.
            bundle.BuyCurrentProduct();
            StoreBundleInfoController checkout = null;
            Assert.True(Pump(() => (checkout = Find<StoreBundleInfoController>()) != null), "the bundle's checkout did not open");
            checkout.OnClickBuy();
            UpsellPopupController upsell = null;
            Assert.True(Pump(() => (upsell = Find<UpsellPopupController>()) != null), "the upsell was not offered");
            Assert.True(upsell.GoToStorePopup.gameObject.activeSelf);
            // The gem count is read from the server's state, not from the client, so a charge the
            // client had not yet shown would still fail this check.
            Assert.Equal(100, Server.State.Player.Premium);
            // Closed in the reverse of their opening order, upsell then checkout, before paging
            // on.
            upsell.Close();
            checkout.Close();

            // NextItem moves from the bundle's page to the prism shop's page.
            motd.NextItem();
            Assert.True(Get<PrismShopScrollViewController>(motd, "_PrismShopView").gameObject.activeSelf);
            motd.GoToStore();
            StoreController store = null;
            Assert.True(Pump(() => (store = Find<StoreController>()) != null), "the store did not open");
            // _filter is private. Prism means GoToStore opened the store on the prism filter.
            Assert.Equal(StoreController.StoreFilter.Prism, Get<StoreController.StoreFilter>(store, "_filter"));
        }

        [Fact]
        public void TheMessageOfTheDaysFreeBoxIsClaimedInTheGachaForNothingThenShowsItsCooldown()
        {
            DailyLoginController daily = null;
            Assert.True(Pump(() => (daily = Find<DailyLoginController>()) != null), "the login's calendar did not open");
            daily.Close();
            DailyMessageController motd = null;
            Assert.True(Pump(() => { Find<TreasureOpeningController>()?.OnTapScreen(); return (motd = Find<DailyMessageController>()) != null; }), "no message of the day");
            UnityEngine.StandIn.Player.RunFrames(5);
            // Both boxes are ready to claim.
            var bronze = Get<FreeProductDisplayController>(motd, "_FreeBronzeController");
            var silver = Get<FreeProductDisplayController>(motd, "_FreeSilverController");
            Assert.All(new[] { bronze, silver }, box => Assert.True(box.ClaimGroup.activeSelf && !box.CooldownGroup.activeSelf));
            int soft, premium;
            // Both currencies are taken together under the lock, so the later check compares them
            // against one snapshot.
            lock (Server.State) (soft, premium) = (Server.State.Player.Soft, Server.State.Player.Premium);
            var bought = new List<string>();
            var drops = new List<BELNEZA.Client.Model.ProductDrop>();
            // The hook records the body of every successful /product/buy request and the drops its
            // response carries, and ignores other paths and errors. Nothing removes it, so every
            // later buy in this test is recorded too.
            BELNEZA.Client.ClientManager.Instance.Client.Middleware.AfterResponse((err, res) =>
            {
                if (err != null || res.OriginalRequest.Path != "/product/buy") return;
                bought.Add(res.OriginalRequest.BodyStr());
                drops.AddRange(((BELNEZA.Client.OZResponseWrapper<BELNEZA.Client.Model.ProductDropWrapper>)res).result.Drops);
            });
            // Held count before the claim for each distinct item the box features, keyed by id. A
            // drop outside the featured items fails the test at the lookup below.
            var before = ProductsManager.Instance.GetProductById("bronze_box_1").FeaturedItems.Select(i => i.GetID()).Distinct().ToDictionary(id => id, Held);

            // The claim opens the gacha, which buys the box with its free token: its drops are revealed, nothing is paid.
            bronze.OnClickClaim();
            Assert.True(Pump(() => { Find<TreasureOpeningController>()?.OnTapScreen(); return Find<TreasureSummaryController>() != null; }), "the box's drops were not revealed");
            // Assert.Single proves the claim made exactly one buy. Its JSON body is parsed to
            // check the product id and the free-token flag.
            var buy = Newtonsoft.Json.Linq.JObject.Parse(Assert.Single(bought));
            Assert.Equal(("bronze_box_1", true), ((string)buy["product_id"], (bool)buy["use_free_tokens"]));
            lock (Server.State) Assert.Equal((soft, premium), (Server.State.Player.Soft, Server.State.Player.Premium));
            // The summary has one cell per drop entry, so two entries of the same item make two
            // cells.
            Assert.Equal(drops.Count, Find<TreasureSummaryController>().CellCount());
            // For each item id, Held must equal the count before plus all its drops' quantities.
            // With 3 held and drops of 2 and 1, Held must return 6.
            Assert.All(drops.GroupBy(d => d.GetID()), drop => Assert.Equal(before[drop.Key] + drop.Sum(d => d.GetQuantity()), Held(drop.Key)));
            Find<TreasureSummaryController>().OnClickContinue();
            // The claim opened the gacha once: no input blocker is left up, and the player's tap on Back goes through.
            Assert.True(Pump(() => Find<TreasureSummaryController>() == null && !BELNEZA.Keystone.UI.WindowsManager.Instance.Fading()
                && !BELNEZA.Keystone.UI.WindowsManager.Instance.BlockingInput), "the summary did not close, or the input stays blocked");

            // Opened again (the mailbox's button), the message of the day shows the box's cooldown.
            Find<GlobalTopBarController>().BackButton.onClick.Invoke();
            // Back must reach the hub first, because the mailbox is opened from the hub's
            // controller.
            Assert.True(Pump(AtHub), "not back at the hub");
            Find<HubContainerController>().OpenMailbox();
            Assert.True(Pump(() => Find<MailboxController>() != null), "the mailbox did not open");
            Find<MailboxController>().OpenDailyMessage();
            Assert.True(Pump(() => (motd = Find<DailyMessageController>()) != null), "no message of the day");
            UnityEngine.StandIn.Player.RunFrames(5);
            // Fetched again from the reopened message of the day. The earlier reference belongs to
            // the first one.
            bronze = Get<FreeProductDisplayController>(motd, "_FreeBronzeController");
            Assert.True(bronze.CooldownGroup.activeSelf && !bronze.ClaimGroup.activeSelf);
            // The cooldown is also checked at its source: the bronze box's token now expires after
            // the server's current time.
            Assert.True(ProductsManager.Instance.GetProductById("bronze_box_1").Tokens.ExpiresAt > GameServer.State.Now());
            // Silver was not claimed and still offers its claim, so the cooldown belongs to each
            // box on its own.
            Assert.True(Get<FreeProductDisplayController>(motd, "_FreeSilverController").ClaimGroup.activeSelf);
        }

        /// <summary>What the server holds of a card or gem: unclaimed copies, and the copies on a companion or a hero's card.</summary>
        int Held(string key)
        {
            // Taken under the same lock as the other reads, so the three sources are summed from
            // one state.
            lock (Server.State)
            {
                GameServer.Player p = Server.State.Player;
                // Missing keys count as zero through GetValueOrDefault. Companions and every
                // hero's abilities are tokens, matched on their id field and summed by their acc
                // field.
                return p.Gems.GetValueOrDefault(key) + p.Cards.GetValueOrDefault(key)
                    + p.Companions.Concat(p.Characters.SelectMany(h => h["abilities"])).Where(t => (string)t["id"] == key).Sum(t => (int)t["acc"]);
            }
        }

        /// <summary>
        /// Reads a private instance field by name. A wrong name makes GetField return null, and the
        /// GetValue call then throws.
        /// </summary>
        static T Get<T>(object target, string field) =>
            (T)target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(target);
    }
}
