/*
 * Tests buying, listing and gacha pulls against a server run in the same process. The constructor
 * turns billing off and puts the client managers on one object. It then logs in and loads the
 * products and prism shop, so every test starts from a loaded store. The tests check the client's
 * view (UserStat, InventoryManager) and the server's Account, which is always read or written
 * under lock (server.State). Buy waits on ProductsManager.BuyProduct's callback. EnterHub and
 * OpenGachaBanner put the hub mode and the summon screen in place before the UI tests press
 * anything.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using BELNEZA.Keystone.UI;
using UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;
using Xunit;

namespace Tests.Store
{
    /// <summary>Stands for MainMode, the mode the gacha and the store open in; the messages their screens send it are
    /// not its concern here.</summary>
    public class HubModeStandIn : GameMode
    {
        public override IEnumerator OnLoad() { yield break; }
        public override IEnumerator OnUnload() { yield break; }
        public override void OnReady() { }
        public override IEnumerator FadeIn() { yield break; }
        public override IEnumerator FadeOut() { yield break; }
    }

    /// <summary>The store through ProductsManager, the billing front and the gacha screens, against the server stand-in run
    /// in-process, with the managers Core and Setup put in place.</summary>
    public class StoreTests : LoggedIn
    {
        readonly ProductsManager products;

        public StoreTests() : base("store")
        {
            // Real-money products take the unavailable path unless a test turns billing on. The
            // setting outlives the test object, so Dispose turns it off again.
            GooglePlayBilling.PlayBilling.SetBillingAvailableForTest(false);
            // As Setup.Start does before the managers come.
            Setup.fromMenu = true;
            // Called before ClientObject creates the managers.
            GameplayUtility.Initialize();
            // All managers share one object, and only its ProductsManager is kept for the tests.
            products = ClientObject(typeof(GamedataManager), typeof(AudioManager), typeof(AnalyticsManager), typeof(SettingsManager), typeof(InventoryManager),
                typeof(CharacterManager), typeof(ProductsManager), typeof(BELNEZA.Telemetry.TelemetryManager), typeof(GameModeManager)).GetComponent<ProductsManager>();
            // Logs in first, so the products and prism shop are fetched for this account.
            LogIn();
            ResponseError error = null;
            bool loaded = false;
            products.GetProductsAndPrismShop((err, store) => { error = err; loaded = true; });
            // Pump runs frames until the callback sets loaded. If the store fails to load, every
            // test fails here with this message.
            Assert.True(Pump(() => loaded), "the store did not load");
            Assert.Null(error);
        }

        public override void Dispose()
        {
            // Billing is reset before the base cleanup, so the next test starts with it
            // unavailable whatever this test set.
            GooglePlayBilling.PlayBilling.SetBillingAvailableForTest(false);
            base.Dispose();
        }

        /// <summary>Buys through ProductsManager.BuyProduct as the store's screens do and waits for the answer.</summary>
        (ResponseError Error, ProductDropWrapper Drops) Buy(Product product)
        {
            ResponseError error = null;
            ProductDropWrapper drops = null;
            bool called = false;
            products.BuyProduct(product, (err, res) => { error = err; drops = res; called = true; });
            // If Pump gives up before the callback runs, the test fails with this message rather
            // than returning stale nulls.
            Assert.True(Pump(() => called), "no answer to the purchase");
            return (error, drops);
        }

        [Fact]
        public void BuyingWithEnoughCurrencyGrantsTheDropsAndTakesThePrice()
        {
            Product potion = products.GetProductById("revive_potion_1");
            // Gems as a player earns them (a level's reward).
            lock (server.State) Account.Premium = (int)potion.Price;
            // Refreshes the client's stat from the server, so UserStat shows the new balance
            // before the checks.
            Assert.Null(Await<ResponseError>(done => client.UserService.GetUserStat(done)));
            int premium = client.UserStat.TotalPremiumCurrency;
            Assert.True(premium >= potion.Price);
            Assert.True(products.UserCanBuy(potion));

            var (error, result) = Buy(potion);

            Assert.Null(error);
            ProductDrop drop = Assert.Single(result.Drops);
            Assert.Equal("revive_potion", drop.GetID());
            // The client total must fall by the price and also equal the server's Premium plus
            // Iap, so both sides agree after the buy.
            Assert.Equal(premium - (int)potion.Price, client.UserStat.TotalPremiumCurrency);
            Assert.Equal(Account.Premium + Account.Iap, client.UserStat.TotalPremiumCurrency);
            // The potion shows up once both in the client's inventory and in the server's account.
            Assert.Equal(1, InventoryManager.Instance.GetQuantity("revive_potion"));
            Assert.Equal(1, Account.Potions["revive_potion"]);
        }

        [Fact]
        public void RealMoneyPurchaseWithBillingUnavailableIsNotMade()
        {
            Product pack = products.GetProductById("hc_pack_small");
            Assert.True(pack.IsIAP());
            int premium = client.UserStat.TotalPremiumCurrency;
            // Billing is off from the constructor, and with it off the vault category does not
            // list the pack.
            Assert.False(InAppPurchaseManager.Instance.IsBillingAvailable);
            Assert.DoesNotContain(pack, products.FilterByCategory(ProductsManager.ProductCategory.VAULT));

            var (error, result) = Buy(pack);

            // A purchase that is not made gives neither an error nor drops. The balance on both
            // sides stays the same.
            Assert.Null(error);
            Assert.Null(result);
            Assert.Equal(premium, client.UserStat.TotalPremiumCurrency);
            Assert.Equal(premium, Account.Premium + Account.Iap);
            // No pending receipt for the pack is kept locally.
            Assert.DoesNotContain("hc_pack_small", EncryptedPlayerPrefs.GetString("__local_purchases__"));
        }

        [Fact]
        public void RealMoneyPurchaseTheStoreDoesNotPayForIsRefused()
        {
            // Billing is available now, but nothing completes the payment. The billing front
            // answers with PurchaseNotMade and marks the error silent.
            GooglePlayBilling.PlayBilling.SetBillingAvailableForTest(true);
            Product pack = products.GetProductById("hc_pack_small");
            int premium = client.UserStat.TotalPremiumCurrency;

            var (error, result) = Buy(pack);

            Assert.Null(result);
            Assert.Equal(GooglePlayBilling.PlayBilling.PurchaseNotMade, error.message);
            Assert.True(error.silent);
            Assert.Equal(premium, Account.Premium + Account.Iap);
        }

        [Fact]
        public void AReceiptTheServerRefusesIsDroppedAndGrantsNothing()
        {
            Product pack = products.GetProductById("hc_pack_small");
            int premium = client.UserStat.TotalPremiumCurrency;
            ResponseError error = null;
            ProductDropWrapper drops = null;
            bool called = false;
            // Sends a receipt straight to the server, skipping the billing front, with a receipt
            // string the server does not accept.
            products.CallBuyProduct(pack, false, "unvalidated-receipt", (err, res) => { error = err; drops = res; called = true; });
            // Kept until the server answers, to be sent again if no answer comes.
            Assert.Contains("hc_pack_small", EncryptedPlayerPrefs.GetString("__local_purchases__"));

            Assert.True(Pump(() => called));
            Assert.NotNull(error);
            Assert.Null(drops);
            Assert.Equal(premium, client.UserStat.TotalPremiumCurrency);
            // Once the server refuses, the pending entry is removed, so the receipt is not sent
            // again.
            Assert.DoesNotContain("hc_pack_small", EncryptedPlayerPrefs.GetString("__local_purchases__"));
        }

        [Fact]
        public void TheStoreListsTheProductsOfItsFilter()
        {
            // The store's screens send messages to the hub mode, so the hub must be running first.
            EnterHub();
            // As HubContainerController.OpenPrismShop opens it, on the essence tab.
            StoreController store = WindowsManager.Instance.OpenWindow("UI/9.0_Store/9.2_Store", UILayer.POPUP).GetComponent<StoreController>();
            store.Init(StoreController.StoreFilter.Essence);

            Assert.True(Pump(() => store.CellCount() > 0), "the store listed nothing");
            // Each essence product gets one cell, and each cell uses the StoreWidget prefab.
            Assert.Equal(products.FilterByCategory(ProductsManager.ProductCategory.ESSENCE).Count, store.CellCount());
            Assert.Equal("UI/Widgets/StoreWidget", store.GetCellPath(0));

            // Switching filters refills the list from the prism shop's products.
            store.FilterByPrism();
            Assert.Equal(products.PrismShop.Products.Count, store.CellCount());
            Assert.True(store.CellCount() > 0);
        }

        [Fact]
        public void APrismOfferIsPaidInPrismsAndWithTooFewOpensTheUpsell()
        {
            PrismShopItem offer = products.PrismShop.Products.First();
            int soft = client.UserStat.SoftCurrency;
            // Precondition: enough soft currency but too few prisms, so the first attempt can fail
            // only for lack of prisms.
            Assert.True(soft >= offer.Price && client.UserStat.PrismCurrency < offer.Price);

            // The first attempt is made with too few prisms and no callback. After a few frames
            // the upsell must be open.
            StoreUtilities.OnPurchasePrism(offer, true, null);
            Player.RunFrames(10);
            Assert.True(WindowsManager.Instance.IsWindowOpen("UI/9.0_Store/9.5.3_Upsell"), "the upsell was not offered");

            // Prisms as a player earns them (a quest's reward): on the server and in the client's stat.
            lock (server.State) Account.Prism = offer.Price;
            client.UserStat.PrismCurrency = offer.Price;
            bool done = false;
            StoreUtilities.OnPurchasePrism(offer, true, () => done = true);

            Assert.True(Pump(() => done), "no answer to the purchase");
            // The balance equalled the price, so after the purchase prisms are 0 on both sides.
            // Soft currency is untouched and the offer is marked bought.
            Assert.True(products.PrismShop.Products.Single(p => p.ID == offer.ID).Bought);
            Assert.Equal(0, (int)client.UserStat.PrismCurrency);
            lock (server.State)
            {
                Assert.Equal(0, Account.Prism);
                Assert.Equal(soft, Account.Soft);
                // The item must appear in at least one of the account's holdings, keyed by the
                // offer's ID.
                Assert.True(new[] { Account.Gems, Account.Cards, Account.Recipes, Account.Potions }.Any(held => held.ContainsKey(offer.GetID())), "the item was not given");
            }
        }

        [Fact]
        public void TooLittleCurrencyRefusesTheGachaPullAndOpensTheUpsell()
        {
            // With zero gems, any pull that costs something is unaffordable. The two asserts below
            // confirm this.
            lock (server.State) Account.Premium = 0;
            NewGachaWidgetController banner = OpenGachaBanner();
            Product pull = products.GetProductById(banner.ProductId);
            Assert.True(client.UserStat.TotalPremiumCurrency < pull.Price);
            Assert.False(products.UserCanBuy(pull));
            var buys = new List<string>();
            // Records every buy request. An empty list afterwards proves the refusal happened on
            // the client, before any request went out.
            client.Client.Middleware.BeforeRequest(req => { if (req.Path.StartsWith("/product/buy")) buys.Add(req.Path); });
            int premium = Account.Premium;

            banner.OnClick();
            UnityEngine.Object.FindObjectOfType<GachaConfirmationPopupController>().OnClickBuy();
            Player.Frame();

            Assert.True(WindowsManager.Instance.IsWindowOpen("UI/9.0_Store/9.5.3_Upsell"));
            // The upsell opens with its button to the store shown.
            Assert.True(UnityEngine.Object.FindObjectOfType<UpsellPopupController>().GoToStorePopup.gameObject.activeSelf);
            Assert.Empty(buys);
            Assert.Equal(premium, Account.Premium);
        }

        [Fact]
        public void AGachaPullOpensTheTreasureAndItsSummaryListsTheDropsTheServerReturned()
        {
            // Starts at 1000 gems, so a pull of price P must leave 1000 − P.
            lock (server.State) Account.Premium = 1000;
            NewGachaWidgetController banner = OpenGachaBanner();
            Product pull = products.GetProductById(banner.ProductId);
            List<ProductDrop> returned = null;
            // Captures the drops exactly as the server returned them, to compare with what the
            // summary lists.
            client.Client.Middleware.AfterResponse((err, res) =>
            {
                if (res is OZResponseWrapper<ProductDropWrapper> bought && res.OriginalRequest.Path == "/product/buy")
                    returned = bought.result.Drops;
            });

            banner.OnClick();
            UnityEngine.Object.FindObjectOfType<GachaConfirmationPopupController>().OnClickBuy();
            Assert.True(Pump(() => UnityEngine.Object.FindObjectOfType<TreasureOpeningController>() != null), "the treasure did not open");
            // The server returned as many drops as the pull promises.
            Assert.Equal(pull.TotalDrops, returned.Count);
            Assert.Equal(1000 - (int)pull.Price, client.UserStat.TotalPremiumCurrency);

            // Skip All, as the player may: the summary comes next.
            UnityEngine.Object.FindObjectOfType<TreasureOpeningController>().OnPressSkip();
            TreasureSummaryController summary = null;
            Assert.True(Pump(() => (summary = UnityEngine.Object.FindObjectOfType<TreasureSummaryController>()) != null), "no summary");
            Assert.Equal(returned.Count, summary.CellCount());
            // Both lists are sorted, so only the same card prefab paths, each the same number of
            // times, must match, not their order.
            var listed = Enumerable.Range(0, summary.CellCount()).Select(summary.GetCellPath).OrderBy(p => p);
            var dropped = returned.Select(d => CardPrefabsHelper.GetCardPrefabPathForConsumable(d.ConsumableType(), d.GetID())).OrderBy(p => p);
            Assert.Equal(dropped, listed);
        }

        [Fact]
        public void TheTutorialsGachaPullIsTheFreeTutorialPack()
        {
            // Gems are checked again at the end: still 100 proves the tutorial pull cost nothing.
            lock (server.State) Account.Premium = 100;
            NewGachaWidgetController banner = OpenGachaBanner();
            // The tutorial starts after the banner is open and before the pull.
            BELNEZA.FTE.FtueManager.Instance.StartFTE("fte_hub_01");
            Assert.True(BELNEZA.FTE.FtueManager.Instance.InTutorial);
            var bought = new List<string>();
            // Reads product_id from the body of each successful buy request.
            client.Client.Middleware.AfterResponse((err, res) => { if (err == null && res.OriginalRequest.Path == "/product/buy") bought.Add((string)Newtonsoft.Json.Linq.JObject.Parse(res.OriginalRequest.BodyStr())["product_id"]); });

            banner.OnClick();
            UnityEngine.Object.FindObjectOfType<GachaConfirmationPopupController>().OnClickBuy();
            Assert.True(Pump(() => UnityEngine.Object.FindObjectOfType<TreasureOpeningController>() != null), "the treasure did not open");
            // Exactly one buy was made, and its product is the value of the fte_gacha_pack
            // constant, not the banner's product.
            Assert.Equal(new[] { GamedataManager.Instance.Gamedata.Constants.FindByPK("fte_gacha_pack").Value }, bought);
            Assert.Equal(100, Account.Premium);
            // The pulled companion (the server takes the card in when the client fetches the heroes it joined).
            Assert.Equal(1, CharacterManager.Instance.FindOwnedCompanionById("comp_toto").Accumulated);
        }

        /// <summary>The hub's mode, running (the gacha and the store send it messages).</summary>
        void EnterHub()
        {
            // Loads the hub scene, then registers a mode object under GameMode/MainMode so SetMode
            // can find a prefab.
            SceneManager.LoadScene("Hubx_merged");
            var mode = new GameObject("MainMode");
            mode.AddComponent<HubModeStandIn>();
            Resources.Register("GameMode/MainMode", mode);
            // OpenGacha is set in the config, which OpenGachaBanner later reads back as
            // CurrentModeData.
            GameModeManager.Instance.SetMode(GameModeManager.GameModeType.MainMode, new MainMode.Config { OpenGacha = true });
            // The mode has started once GameModeObject is set.
            Assert.True(Pump(() => GameModeManager.Instance.GameModeObject != null), "the hub mode did not start");
        }

        /// <summary>What MainMode.OpenGacha opens: the summon screen, whose banners are the gacha packs the server listed.</summary>
        NewGachaWidgetController OpenGachaBanner()
        {
            EnterHub();
            client.gameObject.AddComponent<LevelInfoList>();
            var gacha = WindowsManager.Instance.OpenWindow("UI/9.0_Store/9.1.1_GachaSummon02", UILayer.SCREEN).GetComponent<NewGachaController>();
            // Passes the same config that EnterHub gave SetMode.
            gacha.Init(GameModeManager.Instance.CurrentModeData as MainMode.Config);
            NewGachaWidgetController banner = null;
            Assert.True(Pump(() => (banner = UnityEngine.Object.FindObjectOfType<NewGachaWidgetController>()) != null), "no gacha banner");
            // The summon screen lists one cell for each unique gacha pack.
            Assert.Equal(products.GetUniqueGachaPacks().Count, gacha.CellCount());
            return banner;
        }
    }
}
