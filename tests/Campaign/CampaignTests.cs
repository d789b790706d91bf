/*
 * Drives the client's campaign, Rainbow Road and event flows end to end, checking both the
 * client's cached state and the server's Account, which is always read or written under
 * lock(server.State). Each call goes through the Await helper, which hands the call a done
 * callback and returns the value passed to it. LoadChapter must run before Win, because Win looks
 * nodes up in CurrentChapter. A later chapter is reached only by winning every node of the earlier
 * one and loading again. DrainEnergy and SetGems change the server first and then make a request,
 * so the client reads the new value back. The UI tests register screens, assets or game modes from
 * Program, open windows through WindowsManager and pump frames until a condition holds or a frame
 * limit runs out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using BELNEZA.Client.Service;
using BELNEZA.Keystone.UI;
using Newtonsoft.Json.Linq;
using UI;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Tests.Campaign
{
    /// <summary>The campaign, Rainbow Road and the timed events through CampaignManager, EventManager and their screens,
    /// against the server stand-in run in-process, with the managers Core and Setup put in place.</summary>
    public class CampaignTests : LoggedIn
    {
        /// <summary>
        /// The CampaignManager on the core object that LogIn fed; every helper and test uses this
        /// one instance.
        /// </summary>
        readonly CampaignManager campaigns;

        public CampaignTests() : base("campaign")
        {
            Setup.FTEEnabled = false;
            // All managers go on one object, so the GetComponent below finds CampaignManager on
            // the object returned here.
            GameObject core = ClientObject(typeof(GamedataManager), typeof(AudioManager), typeof(AnalyticsManager), typeof(BELNEZA.Telemetry.TelemetryManager),
                typeof(InventoryManager), typeof(CharacterManager), typeof(ProductsManager), typeof(EventManager), typeof(CampaignManager));
            campaigns = core.GetComponent<CampaignManager>();
            // LogIn is given the condition that characters have arrived, because
            // SelectCharacterById on the next line needs the character list filled.
            LogIn(() => CharacterManager.Instance.Characters.Count > 0);
            // Win, the level-up test and the Rainbow Road test read SelectedCharacter and expect
            // it to be the lion.
            CharacterManager.Instance.SelectCharacterById("lion");
        }

        /// <summary>
        /// These are process-wide statics: PlayerAIActive is set to true by the chapter-map battle
        /// test, so without this reset the next test would start with the setting still in place.
        /// The base teardown runs last.
        /// </summary>
        public override void Dispose()
        {
            BattleManager.PlayerAIActive = false;
            Time.timeScale = 1f;
            base.Dispose();
        }

        /// <summary>
        /// Looks up a campaign row by its key, such as "c0_n1" or "c1001_n1".
        /// </summary>
        static CampaignData Data(string id) => GamedataManager.Instance.Gamedata.Campaign.FindByPK(id);

        /// <summary>
        /// Progress is fetched before the chapter's nodes, and the difficulty is always 1. The
        /// nodes call fills CurrentChapter, which FindNode and Win rely on; tests call this again
        /// after winning the last node of a chapter to move on.
        /// </summary>
        void LoadChapter(int chapter)
        {
            Assert.Null(Await<ResponseError>(done => campaigns.GetOverallProgress((err, list) => done(err))));
            Assert.Null(Await<ResponseError>(done => campaigns.GetNodesForChapterAndDifficulty(chapter, 1, (err, c) => done(err))));
        }

        /// <summary>Starts the node's battle and reports it won with the stars, as the battle does.</summary>
        CampaignCompletedResponse Win(string node, int stars, int healthUsed = -1)
        {
            // The node must be started before it can be completed. A healthUsed of -1, the
            // default, marks an ordinary battle; any value from 0 up marks an event battle and
            // reports that health. The Rainbow Road test passes the hero's full max health this
            // way.
            CampaignData data = Data(node);
            Assert.Null(Await<ResponseError>(done => campaigns.StartCampaign(data, (err, drops) => done(err))));
            var config = new CampaignManager.CompleteCampaignConfig { Data = data, IsEventBattle = healthUsed >= 0, HealthUsed = healthUsed };
            ResponseError error = null;
            // The error is captured through the closure before done(r) runs, so it is already set
            // when Await returns the response.
            CampaignCompletedResponse res = Await<CampaignCompletedResponse>(done => campaigns.CompleteCampaign(config, stars, (err, r) => { error = err; done(r); }));
            Assert.Null(error);
            return res;
        }

        /// <summary>Takes all the player's energy on the server and lets the client hear of it with the next answer.</summary>
        void DrainEnergy()
        {
            // EnergyLeft reads 0 once PveRecover lies PveMax * 5 * 60 past now. With a PveMax of
            // 10, that puts it 3000 past Now().
            lock (server.State)
                Account.PveRecover = GameServer.State.Now() + Account.PveMax * 5 * 60;
            // The server's change reaches the client only with a response, so a progress request
            // is made before EnergyLeft is checked.
            Assert.Null(Await<ResponseError>(done => campaigns.GetOverallProgress((err, list) => done(err))));
            Assert.Equal(0, client.UserStat.PVE.EnergyLeft());
        }

        [Fact]
        public void CompletingANodeRecordsItsStarsAndUnlocksTheNext()
        {
            LoadChapter(0);
            // Before any win only chapter 0 is listed, and node 200 is both locked and absent from
            // the loaded chapter.
            Assert.Equal(new[] { 0 }, campaigns.OverallProgress.Select(c => c.Chapter));
            Assert.False(campaigns.IsNodeUnlocked(0, 1, 200));
            Assert.Null(campaigns.CurrentChapter.FindNode(200));
            // Soft is read before the win: the two 50 drops make the total +100, and the client's
            // SoftCurrency must then match the server's.
            int soft = Account.Soft;

            CampaignCompletedResponse res = Win("c0_n1", 2);

            // The arguments are chapter, difficulty and node. Chapter 0 numbers its nodes 100 and
            // 200, so "c0_n1" is node 100, while chapter 1 numbers them 1, 2 and so on.
            Assert.Equal(2, campaigns.GetNodeStars(0, 1, 100));
            Assert.True(campaigns.IsNodeUnlocked(0, 1, 200));
            Assert.NotNull(campaigns.CurrentChapter.FindNode(200));
            // The node entry's Value holds the same star count that GetNodeStars reports.
            Assert.Equal(2, campaigns.CurrentChapter.FindNode(100).Value);
            // The node's drops from the game data: its one-time 50 essence and the won 50 essence.
            Assert.Equal(new[] { "sc:50", "sc:50" }, res.DropsKeyValue.Select(d => d.Key + ":" + d.GetValue()));
            Assert.Equal(soft + 100, Account.Soft);
            Assert.Equal(Account.Soft, (int)client.UserStat.SoftCurrency);
            // The node is not replayable: once completed it is refused.
            Assert.NotNull(Await<ResponseError>(done => campaigns.StartCampaign(Data("c0_n1"), (err, drops) => done(err))));

            // The last node of chapter 0 opens chapter 1.
            res = Win("c0_n2", 3);
            // The response flags the new chapter, and IsChapterUnlocked sees it without loading
            // the chapter again.
            Assert.True(res.NewChapterUnlocked);
            Assert.True(campaigns.IsChapterUnlocked(1));
        }

        [Fact]
        public void AWonNodeLevelsEveryOwnedHeroWithTheAccountAndTheStatsUpScreenShowsEachOne()
        {
            // Registered so the level-up popup and the stats-up screen it opens can be opened by
            // path.
            Program.RegisterScreens();
            LoadChapter(0);
            // 10 short of the account's level 2: the node's 10 take it there (and the hero with it).
            lock (server.State) Account.Xp = 90;

            // Account xp goes from 90 to 100 with the node's 10, which is enough for level 2 with
            // nothing left over, so level and xp are checked together as (2, 0).
            Win("c0_n1", 3);

            (int, int) Server() { lock (server.State) { var hero = Account.Characters.OfType<JObject>().Single(h => (string)h["gamedata_id"] == "lion"); return ((int)hero["level"], (int)hero["xp"]); } }
            Character lion = CharacterManager.Instance.SelectedCharacter;
            Assert.Equal(2, (int)client.UserStat.Level);
            Assert.Equal((2, 0), ((int)lion.Level, (int)lion.XP));
            Assert.Equal((2, 0), Server());
            // The heroes that did not fight follow the account's level too.
            var owned = CharacterManager.Instance.Characters.Where(c => c.Unlocked).ToList();
            // The other heroes' levels are polled with Pump rather than read at once. The count
            // above 1 keeps the check from passing on the lion alone.
            Assert.True(owned.Count > 1 && Pump(() => owned.All(c => c.Level == 2)), "the other heroes kept the old level");
            // The team level-up's Next opens the stats-up screen: a widget per owned hero, its level before the win -> now.
            var levelUp = WindowsManager.Instance.OpenWindow("UI/1.0_Results/0.3_TeamLevelUp", UILayer.POPUP).GetComponent<LevelUpPopupController>();
            // Init receives the new account level before Next is clicked.
            levelUp.Init(2);
            levelUp.OnClickNext();
            var statsUp = UnityEngine.Object.FindObjectOfType<CharactersStatsUpController>();
            Assert.NotNull(statsUp);
            Player.RunFrames(5);
            // The widget list is private, so it is read by reflection; there must be exactly one
            // widget per owned hero.
            Assert.Equal(owned.Count, ((System.Collections.IList)typeof(CharactersStatsUpController).GetField("_characterStatsWidgets", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(statsUp)).Count);
            // PreviousCharacters keeps each hero's level from before the win, which is 1 for all
            // of them.
            Assert.All(owned, c => Assert.Equal(1, (int)CharacterManager.Instance.PreviousCharacters.Single(p => p.ID == c.ID).Level));
            statsUp.Close();
            // The screen is gone only after later frames, so its closing is polled.
            Assert.True(Pump(() => UnityEngine.Object.FindObjectOfType<CharactersStatsUpController>() == null), "the stats-up screen did not close");
            // The heroes read again (as after a potion): the same level on both sides.
            Assert.Null(Await<ResponseError>(done => CharacterManager.Instance.GetCharacters((err, list) => done(err))));
            lion = CharacterManager.Instance.FindCharacterById("lion");
            Assert.Equal((2, 0), ((int)lion.Level, (int)lion.XP));
            Assert.Equal((2, 0), Server());
        }

        [Fact]
        public void ANodeStartedWithTooLittleEnergyOpensTheEnergyUpsell()
        {
            Assert.Null(Await<ResponseError>(done => ProductsManager.Instance.GetProductsAndPrismShop((err, store) => done(err))));
            LoadChapter(0);
            // Both chapter 0 nodes are won before the energy is drained, so those wins are not
            // refused; chapter 1 is then loaded to reach c1_n1.
            Win("c0_n1", 3);
            Win("c0_n2", 3);
            LoadChapter(1);
            DrainEnergy();

            GameObject go = WindowsManager.Instance.OpenWindow("UI/2.0_Campaign/2.2.5_SelectHero", UILayer.POPUP);
            var popup = go.GetComponent<CampaignNodePopupController>();
            // Node 1 of the loaded chapter 1 is the entry that matches "c1_n1".
            popup.SetUpPopup(Data("c1_n1"), campaigns.CurrentChapter.FindNode(1));
            Player.Frame();
            // Fight is clicked with zero energy, and five frames give the popup time to react.
            popup.OnClickFight();
            Player.RunFrames(5);

            Assert.True(WindowsManager.Instance.IsWindowOpen("UI/9.0_Store/9.5.3.5_EnergyUpsell"));
            // No fade shows that no scene change toward a battle has begun.
            Assert.False(WindowsManager.Instance.Fading(), "no battle is loading");
            // The server keeps to the same rule when asked directly.
            ResponseError error = Await<ResponseError>(done => campaigns.StartCampaign(Data("c1_n1"), (err, drops) => done(err)));
            Assert.Equal("ID_ERROR_NOT_ENOUGH_ENERGY", error.message);
        }

        [Fact]
        public void ARaidOnANodeWithFewerThanThreeStarsIsRefused()
        {
            LoadChapter(0);
            Win("c0_n1", 3);
            Win("c0_n2", 3);
            LoadChapter(1);
            // Two stars are one short of what a raid needs.
            Win("c1_n1", 2);
            GameObject go = WindowsManager.Instance.OpenWindow("UI/2.0_Campaign/2.2.5_BattleNode_1", UILayer.POPUP);
            var popup = go.GetComponent<CampaignNodePopupController>();
            popup.SetUpPopup(Data("c1_n1"), campaigns.CurrentChapter.FindNode(1));
            Player.Frame();

            Assert.False(popup.RaidButton.GetComponent<UnityEngine.UI.Button>().interactable);
            Assert.Equal(LocalizationManager.Instance.Localize("ID_2_2_5_CANNOT_RAID"), popup.RaidText.text);
            ResponseError error = null;
            // Raid is called directly to check that the server refuses too.
            Await<CampaignCompletedResponse>(done => campaigns.Raid(Data("c1_n1"), (err, res) => { error = err; done(res); }));
            Assert.Equal("ID_2_2_5_CANNOT_RAID", error.message);

            // Three stars open the raid: it grants the node's win without a battle.
            Win("c1_n1", 3);
            // The popup is set up again so the button reads the new star count.
            popup.SetUpPopup(Data("c1_n1"), campaigns.CurrentChapter.FindNode(1));
            Assert.True(popup.RaidButton.GetComponent<UnityEngine.UI.Button>().interactable);
            int soft = Account.Soft;
            CampaignCompletedResponse raid = Await<CampaignCompletedResponse>(done => campaigns.Raid(Data("c1_n1"), (err, res) => { error = err; done(res); }));
            Assert.Null(error);
            // The raid alone pays 80 soft.
            Assert.Equal(soft + 80, Account.Soft);
            Assert.Equal(3, campaigns.GetNodeStars(1, 1, 1));
        }

        [Fact]
        public void AReviveUsesARevivePotionAndIsRefusedWithoutOne()
        {
            LoadChapter(0);
            // A revive needs a running battle, so the node is started first; with no potions the
            // revive is refused.
            Assert.Null(Await<ResponseError>(done => campaigns.StartCampaign(Data("c0_n1"), (err, drops) => done(err))));
            // ReviveBattle is passed as a method group, taking done as its callback.
            Assert.NotNull(Await<ResponseError>(campaigns.ReviveBattle));
            lock (server.State) Account.Potions["revive_potion"] = 2;
            Assert.Null(Await<ResponseError>(campaigns.ReviveBattle));
            // Two potions on the server and one revive leave one, and the client's inventory has
            // already picked up that count.
            Assert.Equal(1, InventoryManager.Instance.GetQuantity("revive_potion"));
        }

        /// <summary>Sets the player's gems on the server and lets the client fetch its stats.</summary>
        void SetGems(int gems)
        {
            // GetUserStat follows so the client sees the new gem count before any screen reads it.
            lock (server.State) Account.Premium = gems;
            Assert.Null(Await<ResponseError>(done => client.UserService.GetUserStat(done)));
        }

        [Fact]
        public void TheReviveOfferBuysAPotionWithGemsAndShortOfThemOffersAGemPackThatIsNotPaid()
        {
            Program.RegisterScreens();
            // The player has no gems, so the purchase below must fail.
            SetGems(0);
            var revive = WindowsManager.Instance.OpenWindow(ConstantsManager.CM.BATTLE_REVIVE_PREFAB, UILayer.POPUP).GetComponent<RevivePopupController>();
            revive.Init(() => { }, () => { });
            // With no potion owned, the offer shows its buy group.
            Assert.True(revive.BuyPotionGroup.activeSelf);

            // Short of gems: the checkout offers a pack of them for real money, which the billing stand-in does not take.
            revive.OnBuySingle();
            UnityEngine.Object.FindObjectOfType<StoreItemInfoController>().OnClickBuy();
            Assert.True(Pump(() => WindowsManager.Instance.IsWindowOpen("UI/Windows/GenericPopupDialogue")), "no purchase error shown");
            // Premium plus Iap covers both kinds of gems. GetValueOrDefault gives 0 when no potion
            // entry exists, so (0, 0) means nothing was charged or granted.
            lock (server.State)
                Assert.Equal((0, 0), (Account.Premium + Account.Iap, Account.Potions.GetValueOrDefault("revive_potion")));

            // With the gems the potion is bought, and the offer turns to using it.
            SetGems((int)ProductsManager.Instance.GetProductById("revive_potion_1").Price);
            revive.OnBuySingle();
            // The switch to the use group happens once the bought potion arrives, so it is polled.
            Assert.True(Pump(() => revive.UsePotionGroup.activeSelf), "the offer did not turn to using the potion");
            lock (server.State)
                Assert.Equal((0, 1), (Account.Premium, Account.Potions["revive_potion"]));
        }

        [Fact]
        public void TheReviveOfferShowsThePricesOfAPotionAndOfTheBundle()
        {
            Program.RegisterScreens();
            Assert.Null(Await<ResponseError>(done => ProductsManager.Instance.GetProductsAndPrismShop((err, store) => done(err))));
            var revive = WindowsManager.Instance.OpenWindow(ConstantsManager.CM.BATTLE_REVIVE_PREFAB, UILayer.POPUP).GetComponent<RevivePopupController>();
            revive.Init(() => { }, () => { });
            // The single price text is built from the product's Price, while the bundle text is a
            // fixed string.
            Assert.Equal("Buy 1 for " + ProductsManager.Instance.GetProductById("revive_potion_1").Price, revive.BuySingleCostText.text);
            Assert.Equal("Buy 10 for $4.99 USD", revive.BuyBundleCostText.text);
        }

        [Fact]
        public void TheRainbowRoadsHealthPotionIsBoughtForGemsOnItsPotionSelect()
        {
            Program.RegisterScreens();
            SetGems(100);
            // A hurt hero can use the health potion, so the empty stack offers it for sale.
            EventBattleUtility.SetCharacterHealthUsed(CharacterManager.Instance.SelectedCharacter.ID, 10);
            var potions = WindowsManager.Instance.OpenWindow("UI/23.0_RainbowRoad/23.7_RainbowInventory", UILayer.POPUP).GetComponent<RainbowRoadPotionSelectController>();
            potions.Init(Data("c1001_n1"), chosen => { });
            RainbowRoadItemCellController cell = null;
            // The cell is assigned inside the polled condition, so it holds the found controller
            // once Pump returns.
            Assert.True(Pump(() => (cell = UnityEngine.Object.FindObjectOfType<RainbowRoadItemCellController>()) != null), "no potion listed");

            cell.OnBuy();
            UnityEngine.Object.FindObjectOfType<StoreItemInfoController>().OnClickBuy();

            Assert.True(Pump(() => InventoryManager.Instance.GetQuantity("rainbow_health_potion") == 1), "the potion was not given");
            lock (server.State)
                Assert.Equal(100 - (int)ProductsManager.Instance.GetProductById("event_rainbow_health_potion").Price, Account.Premium);
        }

        [Fact]
        public void AGateOpensOnceThePlayerHoldsTheItemsItAsksFor()
        {
            LoadChapter(0);
            Win("c0_n1", 3);
            Win("c0_n2", 3);
            LoadChapter(1);
            // Nodes 1 to 3 of chapter 1 are won to reach the gate at node 4.
            foreach (string node in new[] { "c1_n1", "c1_n2", "c1_n3" })
                Win(node, 3);
            // One evo_pearl is refused and two pass, so this gate asks for at least two.
            lock (server.State) Account.Recipes["evo_pearl"] = 1;

            ResponseError error = null;
            Await<CampaignCompletedResponse>(done => campaigns.CompleteGate(Data("c1_n4"), 1, (err, res) => { error = err; done(res); }));
            Assert.Equal("ID_2_2_3_GATELOCK_TEXT", error.message);

            lock (server.State) Account.Recipes["evo_pearl"] = 2;
            Await<CampaignCompletedResponse>(done => campaigns.CompleteGate(Data("c1_n4"), 1, (err, res) => { error = err; done(res); }));
            Assert.Null(error);
            // A passed gate counts as a completed node.
            Assert.True(campaigns.IsNodeCompleted(1, 1, 4));
        }

        [Fact]
        public void RainbowRoadCarriesAHerosHealthToTheNextWaveWhereAFallenHeroIsRevivedWithABoughtPotion()
        {
            Program.RegisterScreens();
            // The hero select's cards read the game's mode.
            client.gameObject.AddComponent<GameModeManager>();
            Assert.Null(Await<ResponseError>(done => campaigns.GetOverallProgress((err, list) => done(err))));
            // On the first fetch the health-reset flag is set, and only wave 1 is listed, while
            // the screen below draws all three waves.
            GetRainbowRoadCampaignsResponse road = Await<GetRainbowRoadCampaignsResponse>(done => campaigns.GetEventCampaigns((err, r) => done(r)));
            Assert.True(road.HealthReset, "a new event starts the heroes' health over");
            Assert.Equal(new[] { 1 }, road.Campaigns.Single().Nodes.Select(n => n.Id));
            // The road's screen lists every wave of the game data, as EventCampaignMode opens it.
            var main = WindowsManager.Instance.OpenWindow("UI/23.0_RainbowRoad/23.0_RainbowMain", UILayer.SCREEN).GetComponent<RainbowRoadMainController>();
            // The screen is set up from the fetched campaigns and positions.
            main.Init(new EventCampaignMode.Config { AvailableCampaignList = road.Campaigns, Positions = road.Positions });
            Assert.Equal(3, main.CellCount());
            Assert.False(WindowsManager.Instance.IsWindowOpen("UI/Windows/GenericPopupDialogue"), "the event is running");
            Character lion = CharacterManager.Instance.SelectedCharacter;
            int max = lion.GetMaxHealth();

            // Wave 1 is won with the hero fallen: the battle reports the health it used and leaves it on the hero.
            EventBattleUtility.SetCharacterHealthUsed(lion.ID, max);
            Win("c1001_n1", 1, max);
            lock (server.State)
                Assert.Equal(max, (int)Account.Characters.OfType<JObject>().Single(h => (string)h["gamedata_id"] == "lion")["rainbow_used_health"]);

            // The results screen heals the standing heroes only; the fallen one stays down.
            Program.RegisterBattle();
            var results = WindowsManager.Instance.OpenWindow("UI/23.0_RainbowRoad/23.1.4_PostBattleResultsWin", UILayer.POPUP).GetComponent<RainbowRoadBattleResultsController>();
            results.Init(new ResultsConfig { Win = true, CampaignData = Data("c1001_n1") }, null);
            // The results screen keeps the fallen hero's used health at max.
            Assert.Equal(max, EventBattleUtility.GetCharacterHealthUsed(lion.ID));

            // Back on the road wave 2 is next, and the hero comes to it with the health it has left: it must be revived.
            road = Await<GetRainbowRoadCampaignsResponse>(done => campaigns.GetEventCampaigns((err, r) => done(r)));
            // The second fetch does not reset health, so the fallen hero stays down on the road.
            Assert.False(road.HealthReset);
            // Wave 1 is now completed, so the only uncompleted node must be wave 2.
            Node wave2 = road.Campaigns.Single().Nodes.Single(n => !n.IsCompleted());
            Assert.Equal(2, wave2.Id);
            var select = WindowsManager.Instance.OpenWindow("UI/23.0_RainbowRoad/23.1.1_RainbowCharacterSelect", UILayer.POPUP).GetComponent<RainbowRoadHeroSelectController>();
            select.SetUpPopup(Data("c1001_n2"), wave2, 2, 3);
            // A fallen hero gets the revive layout instead of the loadout, and Next stays
            // disabled.
            Assert.True(select.ReviveLayout.activeSelf);
            Assert.False(select.LoadoutLayout.activeSelf);
            Assert.False(select.NextButton.GetComponent<UnityEngine.UI.Button>().interactable);

            // The revive shows its price; short of gems its buy opens the upsell and takes nothing.
            int price = (int)ProductsManager.Instance.GetProductById("event_revive_potion").Price;
            // The button text ends with the event revive potion's price.
            Assert.EndsWith(price.ToString(), select.ReviveActionButtonText.text);
            // One gem short of the price makes the checkout fall through to the upsell.
            SetGems(price - 1);
            select.OnActionClick();
            var checkout = UnityEngine.Object.FindObjectOfType<StoreItemInfoController>();
            checkout.OnClickBuy();
            Assert.True(WindowsManager.Instance.IsWindowOpen("UI/9.0_Store/9.5.3_Upsell"), "no upsell");
            lock (server.State)
                Assert.Equal((price - 1, 0), (Account.Premium, Account.Potions.GetValueOrDefault("revive_potion")));
            // Both windows are closed so the next checkout starts fresh.
            UnityEngine.Object.FindObjectOfType<UpsellPopupController>().Close();
            checkout.Close();

            // With the gems the potion is bought and used: the hero is back on the road.
            SetGems(price);
            select.OnActionClick();
            // More than one checkout may still exist, so only the active one is clicked.
            UnityEngine.Object.FindObjectsOfType<StoreItemInfoController>().Single(w => w.gameObject.activeInHierarchy).OnClickBuy();
            // The revive completes after the purchase response, so the layout switch is polled.
            Assert.True(Pump(() => select.LoadoutLayout.activeSelf), "the hero was not revived");
            Assert.False(select.ReviveLayout.activeSelf);
            // The bought potion is consumed at once: zero potions, zero gems and zero used health,
            // on the client and on the server.
            Assert.Equal(0, EventBattleUtility.GetCharacterHealthUsed(lion.ID));
            Assert.Equal(0, InventoryManager.Instance.GetQuantity("revive_potion"));
            lock (server.State)
                Assert.Equal((0, 0, 0), (Account.Premium, Account.Potions.GetValueOrDefault("revive_potion"),
                    (int)Account.Characters.OfType<JObject>().Single(h => (string)h["gamedata_id"] == "lion")["rainbow_used_health"]));
        }

        [Fact]
        public void AStoryStopPlaysItsDialogueAndShowsCompleted()
        {
            Setup.fromMenu = true;
            Program.RegisterAssets();
            // The client object must survive the scene change that SetMode brings.
            UnityEngine.Object.DontDestroyOnLoad(client.gameObject);
            client.gameObject.AddComponent<LevelInfoList>();
            client.gameObject.AddComponent<SuperCamManager>();
            client.gameObject.AddComponent<GameModeManager>();
            Program.RegisterGameModes();
            Program.RegisterCampaignMap();
            LoadChapter(0);
            // Winning both chapter 0 nodes opens chapter 1, where the story stop lies.
            Win("c0_n1", 3);
            Win("c0_n2", 3);

            // Opens chapter 1 at difficulty 1.
            GameModeManager.Instance.SetMode(GameModeManager.GameModeType.CampaignMode, new CampaignMode.Config { ChapterToLoad = 1, DifficultyToLoad = 1 });
            // The trailing space in the name prefix keeps a node such as "c1_n50 " from matching
            // "c1_n5 ".
            Func<CampaignMap.MapNodeDialogueController> node = () => UnityEngine.Object.FindObjectsOfType<CampaignMap.MapNodeDialogueController>().FirstOrDefault(n => n.name.StartsWith("c1_n5 "));
            // The map is ready once the node exists and no fade is running.
            Assert.True(Pump(() => node() != null && !WindowsManager.Instance.Fading()), "the chapter map did not open");
            Assert.True(node().NodeButton.interactable);

            // Its lines are tapped through; the server records the stop and the map shows it completed.
            node().OnSelectNode();
            var lines = new List<string>();
            // Each pumped frame taps any active dialogue line and records its name. The loop ends
            // when the node shows completed and no dialogue remains, within 30 tries.
            Assert.True(Pump(() =>
            {
                var dialog = UnityEngine.Object.FindObjectOfType<Dialogs.DialogController>();
                if (dialog != null && dialog.gameObject.activeInHierarchy) { lines.Add(dialog.name); dialog.OnTap(); }
                return node().CompleteImage.gameObject.activeSelf && dialog == null;
            }, 30), "the story stop did not complete and close its dialogue");
            Assert.NotEmpty(lines);
            Assert.True(campaigns.IsNodeCompleted(1, 1, 5));
            // The server's completed_node_map for chapter 1 holds 1 under the node's key "5".
            lock (server.State) Assert.Equal(1, (int)Account.Campaigns.OfType<JObject>().Single(k => (int)k["chapter"] == 1)["completed_node_map"]["5"]);
        }

        [Fact]
        public void ANodeWonFromTheChapterMapShowsCompletedWithItsStars()
        {
            // The battle's engine assets and managers; the audio mix is set up when AudioManager wakes from the menu.
            Tests.Battle.BattleAssets.UseRepositoryResources();
            Setup.fromMenu = true;
            // The player side fights without input; Dispose sets this back to false.
            BattleManager.PlayerAIActive = true;
            Program.RegisterAssets();
            UnityEngine.Object.DontDestroyOnLoad(client.gameObject);
            client.gameObject.AddComponent<AudioManager>();
            client.gameObject.AddComponent<LevelInfoList>();
            client.gameObject.AddComponent<SuperCamManager>();
            client.gameObject.AddComponent<GameModeManager>();
            Program.RegisterGameModes();
            Program.RegisterBattle();
            Program.RegisterCampaignMap();
            Assert.Null(Await<ResponseError>(done => ProductsManager.Instance.GetProductsAndPrismShop((err, store) => done(err))));
            // A level 30 lion, on the server and here, wins the node's battle alone (at level 10 the monkey, striking first, outlasts it).
            var hero = JObject.Parse("{_id:'h-lion',gamedata_id:'lion',level:30,xp:0,evo:'lion_evo_0',sel_companions:[],gems:[],skins:[],rainbow_used_health:0}");
            hero["abilities"] = new JArray(new[] { "lion_courageousclaw", "lion_strike", "lion_guard" }.Select(a => new JObject { ["id"] = a, ["level"] = 1 }));
            hero["sel_abilities"] = new JArray("lion_courageousclaw", "lion_strike", "lion_guard");
            // The old lion entries are removed first, so the Single lookups on the server find the
            // new hero only.
            lock (server.State) { foreach (JObject h in Account.Characters.OfType<JObject>().Where(h => (string)h["gamedata_id"] == "lion").ToList()) h.Remove(); Account.Characters.Add(hero); }
            // The client's list gets the same hero, and it is then selected again so the selection
            // comes from the new entry.
            CharacterManager.Instance.Characters.RemoveAll(c => c.ID == "lion");
            CharacterManager.Instance.Characters.Add(Newtonsoft.Json.JsonConvert.DeserializeObject<Character>(hero.ToString()));
            CharacterManager.Instance.SelectCharacterById("lion");

            // Opens chapter 0 at difficulty 1, where the "c0_n1" node stands.
            GameModeManager.Instance.SetMode(GameModeManager.GameModeType.CampaignMode, new CampaignMode.Config { ChapterToLoad = 0, DifficultyToLoad = 1 });
            Func<CampaignMap.MapNodeBattleController> node = () => UnityEngine.Object.FindObjectsOfType<CampaignMap.MapNodeBattleController>().FirstOrDefault(n => n.name.StartsWith("c0_n1 "));
            Assert.True(Pump(() => node() != null && !WindowsManager.Instance.Fading()), "the chapter map did not open");
            // Before the battle the node does not show completed.
            Assert.False(node().CompleteImage.gameObject.activeSelf);

            node().OnSelectNode();
            Player.Frame();
            // Selecting a battle node opens its battle popup, whose Fight starts the node.
            Assert.True(WindowsManager.Instance.IsWindowOpen("UI/2.0_Campaign/2.2.5_BattleNode_1"));
            UnityEngine.Object.FindObjectOfType<CampaignNodePopupController>().OnClickFight();
            // The node's intro dialogue is tapped through; then the battle starts.
            Assert.True(Pump(() =>
            {
                var dialog = UnityEngine.Object.FindObjectOfType<Dialogs.DialogController>();
                if (dialog != null && dialog.gameObject.activeInHierarchy) dialog.OnTap();
                return BattleManager.Instance != null && BattleManager.Instance.BattlePhase == BattleManager.BattlePhases.FIGHT;
            }, 60), "the battle did not start");
            // The battle runs on its own for up to 600 steps.
            Assert.True(Tests.Battle.BattleTests.RunUntilOver(600), "the battle never ended");
            Assert.True(BattleManager.Instance.PlayerWon, "the level 30 lion lost");
            // Stars are recorded and the results popup shown before the counts are compared.
            Assert.True(Pump(() => campaigns.GetNodeStars(0, 1, 100) > 0 && UnityEngine.Object.FindObjectOfType<BattleResultsPopupController>() != null, 60), "no result");
            int stars = campaigns.GetNodeStars(0, 1, 100);
            // The server's completed_node_map for chapter 0 holds the same stars under the node's
            // key "100".
            lock (server.State) Assert.Equal(stars, (int)Account.Campaigns.OfType<JObject>().Single(k => (int)k["chapter"] == 0)["completed_node_map"]["100"]);

            // Continue leaves the results and returns to campaign mode.
            UnityEngine.Object.FindObjectOfType<BattleResultsPopupController>().OnClickContinue();
            Assert.True(Pump(() => GameModeManager.Instance.CurrentModeType == GameModeManager.GameModeType.CampaignMode && node() != null && !WindowsManager.Instance.Fading(), 60), "the map did not come back");
            // Thirty frames let the map nodes draw their new state before they are checked.
            Player.RunFrames(30);
            Assert.True(node().CompleteImage.gameObject.activeSelf, "the node does not show completed");
            // The star widget's count is private, so it is read by reflection and must equal the
            // recorded stars.
            Assert.Equal(stars, (int)typeof(StarRatingWidgetController).GetField("_startCount", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(node().StarsController));
        }

        [Fact]
        public void AWonMatchInTheRunningEventPutsThePlayerOnItsLeaderboard()
        {
            List<EventInfo> events = Await<List<EventInfo>>(done => EventManager.Instance.ListEvents(done));
            // The manager keeps the very list it hands back, not a copy.
            Assert.Same(events, EventManager.Instance.Events);
            EventInfo current = EventManager.Instance.GetCurrentEvent();
            Assert.Contains(current, events);

            // An event match is refused for a hero the player doesn't own.
            Assert.NotNull(Await<ResponseError>(done => EventManager.Instance.RequestMatch("enemy_monkey", (err, r) => done(err))));
            Assert.NotNull(Await<MatchStartResponse>(done => EventManager.Instance.RequestMatch("lion", (err, r) => done(r))));
            // The match is requested and then completed for the owned lion, which puts the player
            // on the board.
            Assert.NotNull(Await<MatchCompleteResponse>(done => EventManager.Instance.CompleteMatch("lion", 1, (err, r) => done(r))));
            LeaderboardWrapper board = Await<LeaderboardWrapper>(done => EventManager.Instance.GetLeaderboard((err, r) => done(r)));
            // With one match won, the player is first and the only entry, shown by their own
            // nickname.
            Assert.Equal(1, board.Position);
            Assert.Equal(client.User.Nickname, board.Leaderboards.Single().UserFriendlyName);
        }
    }
}
