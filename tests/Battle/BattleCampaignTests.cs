/*
 * Runs campaign and Rainbow Road battles in-process against a server whose account the tests read
 * and change under a lock on server.State. The constructor sets up resources, managers, login,
 * test data, game modes and the battle, in that order, and Dispose puts the static switches back.
 * StartNode gives the lion and makes the campaign calls the map makes before the server starts the
 * node. The tests then start battles with BattleTests.StartBattle, kill actors and tap UI
 * controllers. Each test checks the payout, stars or screens that follow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Keystone.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Tests.Battle
{
    /// <summary>Campaign and Rainbow Road battles against the server stand-in run in-process: started on the server, lost, completed.</summary>
    public class BattleCampaignTests : LoggedIn
    {
        /// <summary>
        /// AddTestData loads through GamedataManager.Instance, so it has to follow the ClientObject
        /// call that creates that manager. It also comes after LogIn, and the modes and battle are
        /// registered only once the data is in.
        /// </summary>
        public BattleCampaignTests() : base("battle-campaign")
        {
            BattleAssets.UseRepositoryResources();
            Setup.FTEEnabled = false;
            Setup.fromMenu = true;
            // With PlayerAIActive on, the player's side plays its own turns, so a battle can reach
            // a result without taps.
            BattleManager.PlayerAIActive = true;
            Program.RegisterAssets();
            // DontDestroyOnLoad keeps these managers alive across scene loads for the rest of the
            // test.
            UnityEngine.Object.DontDestroyOnLoad(ClientObject(typeof(GamedataManager), typeof(AudioManager), typeof(AnalyticsManager),
                typeof(BELNEZA.Telemetry.TelemetryManager), typeof(InventoryManager), typeof(CharacterManager), typeof(ProductsManager),
                typeof(CampaignManager), typeof(LevelInfoList), typeof(SuperCamManager), typeof(GameModeManager)));
            LogIn();
            BattleAssets.AddTestData();
            Program.RegisterGameModes();
            Program.RegisterBattle();
        }

        public override void Dispose()
        {
            // These are static switches that outlive the instance, so they are reset before the
            // base class tears down, and the next test starts from the defaults.
            BattleManager.PlayerAIActive = false;
            Time.timeScale = 1f;
            base.Dispose();
        }

        /// <summary>
        /// Returns the first T whose GameObject is active in the hierarchy, or null when there is
        /// none. Inactive copies are skipped, so a screen that is only hidden does not count as
        /// open.
        /// </summary>
        static T Find<T>() where T : Component => UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(c => c.gameObject.activeInHierarchy);

        /// <summary>The lion the player owns, on the server and in CharacterManager, with its class's mandatory card and two more selected.</summary>
        void GiveLion()
        {
            // The same JSON goes to the server's account and is deserialized into the client's
            // Character, so both sides hold an identical hero. rainbow_used_health starts at 0.
            var hero = new JObject
            {
                ["_id"] = "h-lion", ["gamedata_id"] = "lion", ["level"] = 10, ["xp"] = 0, ["evo"] = "lion_evo_0",
                ["abilities"] = new JArray(new[] { "lion_courageousclaw", "lion_strike", "lion_guard" }.Select(a => new JObject { ["id"] = a, ["level"] = 1 })),
                ["sel_abilities"] = new JArray("lion_courageousclaw", "lion_strike", "lion_guard"),
                ["sel_companions"] = new JArray(), ["gems"] = new JArray(), ["skins"] = new JArray(), ["rainbow_used_health"] = 0,
            };
            // Account is shared with the server's request handling, so this write, like every read
            // in these tests, holds the server.State lock.
            lock (server.State) Account.Characters.Add(hero);
            CharacterManager.Instance.Characters.Add(JsonConvert.DeserializeObject<Character>(hero.ToString()));
            CharacterManager.Instance.SelectCharacterById("lion");
        }

        /// <summary>The lion's battle on node c0_n1, started on the server as the campaign map starts it.</summary>
        BattleMode.ModeData StartNode()
        {
            GiveLion();
            var campaigns = CampaignManager.Instance;
            // Each flag is set inside its callback. Pump runs until the flag turns true, and the
            // Assert.Null inside the callback fails the test if the call returned an error.
            bool listed = false, opened = false, started = false;
            // As the campaign map does: the progress, then the chapter's nodes.
            campaigns.GetOverallProgress((err, list) => { Assert.Null(err); listed = true; });
            Assert.True(Pump(() => listed));
            campaigns.GetNodesForChapterAndDifficulty(0, 1, (err, chapter) => { Assert.Null(err); opened = true; });
            Assert.True(Pump(() => opened));
            // The battle data is built locally with a level-10 companion. StartCampaign must then
            // succeed on the server before the caller runs the battle.
            BattleMode.ModeData data = BattleTests.CampaignBattle("c0_n1", 10);
            campaigns.StartCampaign(data.SelectedCampaign, (err, drops) => { Assert.Null(err); started = true; });
            Assert.True(Pump(() => started));
            return data;
        }

        [Fact]
        public void LostCampaignBattlePaysWhatTheDataGivesForALoss()
        {
            BattleMode.ModeData data = StartNode();
            BattleManager bm = BattleTests.StartBattle(data);
            int soft;
            // The soft currency is read before the loss, so the payout can be checked as a
            // difference.
            lock (server.State) soft = Account.Soft;

            // ToList takes a copy first, so the loop does not enumerate ActorPool while Kill runs.
            foreach (ActorController actor in bm.Factory.ActorPool.Where(a => a.OwnerID == "player").ToList()) actor.Kill();
            global::UI.RevivePopupController revive = null;
            // The popup is assigned inside the wait's condition, so the instance found can be
            // tapped right after.
            Assert.True(Player.RunUntil(() => (revive = UnityEngine.Object.FindObjectOfType<global::UI.RevivePopupController>()) != null, 3000, 5), "no revive offered");
            revive.OnClickGiveUp();

            // The loss is seen as a change in Account.Soft, and the wait ends at the first change.
            Assert.True(Player.RunUntil(() => { lock (server.State) return Account.Soft != soft; }, 3000, 5), "the loss was not reported");
            lock (server.State)
            {
                // Example: with 100 soft before the battle and a CurrencyLose of 20, the account
                // must hold exactly 120.
                Assert.Equal(soft + data.SelectedCampaign.CurrencyLose, Account.Soft);
                // The hero stays at the account's level and experience, which a loss does not add to.
                JObject lion = Account.Characters.OfType<JObject>().First(h => (string)h["gamedata_id"] == "lion");
                Assert.Equal((Account.Level, Account.Xp), ((int)lion["level"], (int)lion["xp"]));
            }
            Assert.True(CampaignManager.Instance.GetNodeStars(0, 1, 100) < 1, "the lost node got stars");
        }

        [Fact]
        public void AWinPastTheNodesTurnGoalGetsFewerStars()
        {
            BattleMode.ModeData data = StartNode();
            // Turns are held so the turn count can be set before any turn runs.
            BattleManager bm = BattleTests.StartBattle(data, holdTurns: true);
            // The unhurt lion wins one turn past the node's turn goal (star_turn_req).
            bm.TurnCount = data.SelectedCampaign.TurnReqForStar + 1;
            foreach (ActorController actor in bm.Factory.ActorPool.Where(a => a.OwnerID == "opponent").ToList()) actor.Kill();
            // Releasing the turns lets the battle see that no opponent is left and end as a win.
            bm.PauseTurns = false;

            // Stars above zero are the sign that the win has reached CampaignManager.
            Assert.True(Player.RunUntil(() => CampaignManager.Instance.GetNodeStars(0, 1, 100) > 0, 3000, 5), "the win was not reported");
            Assert.True(bm.PlayerWon);
            Assert.Equal(2, CampaignManager.Instance.GetNodeStars(0, 1, 100));
            // The server's record for chapter 0 keeps the node's stars under the key "100" in
            // completed_node_map, the same 0, 1, 100 the client's GetNodeStars reads.
            lock (server.State) Assert.Equal(2, (int)Account.Campaigns.OfType<JObject>().Single(k => (int)k["chapter"] == 0)["completed_node_map"]["100"]);
        }

        [Fact]
        public void ALostRainbowRoadWaveShowsTheRoadsResultsAndGoesBackToTheRoad()
        {
            // The product and prism shop has to load without error before the Rainbow Road mode is
            // set.
            Assert.Null(Await<BELNEZA.Client.ResponseError>(done => ProductsManager.Instance.GetProductsAndPrismShop((err, store) => done(err))));
            GameModeManager.Instance.SetMode(GameModeManager.GameModeType.EventCampaignMode, new EventCampaignMode.Config());
            // The road counts as open only once its main controller is active and WindowsManager
            // has stopped fading.
            Assert.True(Pump(() => Find<global::UI.RainbowRoadMainController>() != null && !WindowsManager.Instance.Fading()), "the road did not open");
            Find<global::UI.RainbowRoadMainController>().OnClickBattle();
            // A few frames let the next screen come up before its controller is looked up, since
            // Find returns null until then.
            Player.RunFrames(5);
            Find<global::UI.RainbowRoadHeroSelectController>().OnClickNext();
            Player.RunFrames(5);
            Find<global::UI.RainbowRoadPotionSelectController>().OnClickFight();
            Assert.True(Pump(() => BattleManager.Instance != null && BattleManager.Instance.BattlePhase == BattleManager.BattlePhases.FIGHT, 60), "the wave did not start");

            foreach (ActorController actor in BattleManager.Instance.Factory.ActorPool.Where(a => a.OwnerID == "player").ToList()) actor.Kill();
            Assert.True(Pump(() => Find<global::UI.RevivePopupController>() != null, 60), "no revive offered");
            Find<global::UI.RevivePopupController>().OnClickGiveUp();
            Assert.True(Pump(() => Find<global::UI.RainbowRoadBattleResultsController>() != null, 60), "the road's results did not open");
            // A road battle shows its own results screen, so the ordinary battle results popup
            // must not be there.
            Assert.Null(Find<global::UI.BattleResultsPopupController>());

            Find<global::UI.RainbowRoadBattleResultsController>().OnClickContinue();
            // Continuing must keep EventCampaignMode and bring the road's main screen back with no
            // fade still running.
            Assert.True(Pump(() => GameModeManager.Instance.CurrentModeType == GameModeManager.GameModeType.EventCampaignMode
                && Find<global::UI.RainbowRoadMainController>() != null && !WindowsManager.Instance.Fading(), 60), "the road did not come back");
        }

        [Fact]
        public void WinningTheTutorialsChapterOpensChapterOneToATapOnTheWorldMap()
        {
            // This is the one test that opens the world map, so the campaign map is registered
            // only here.
            Program.RegisterCampaignMap();
            var campaigns = CampaignManager.Instance;
            // No hero is given in this test, so it waits for CharacterManager to have one selected
            // before calling the campaign.
            Assert.True(Pump(() => CharacterManager.Instance.SelectedCharacter != null));
            Assert.Null(Await<BELNEZA.Client.ResponseError>(done => campaigns.GetOverallProgress((err, list) => done(err))));
            Assert.Null(Await<BELNEZA.Client.ResponseError>(done => campaigns.GetNodesForChapterAndDifficulty(0, 1, (err, c) => done(err))));
            Assert.False(campaigns.IsChapterUnlocked(1), "chapter 1 is open before the tutorial's chapter 0 is won");

            // The tutorial's two battles, won as a battle reports them.
            foreach (string id in new[] { "c0_n1", "c0_n2" })
            {
                var node = GamedataManager.Instance.Gamedata.Campaign.FindByPK(id);
                Assert.Null(Await<BELNEZA.Client.ResponseError>(done => campaigns.StartCampaign(node, (err, drops) => done(err))));
                // Each node is started, then completed with 3 stars, in the same
                // start-then-complete order a battle follows.
                Assert.Null(Await<BELNEZA.Client.ResponseError>(done => campaigns.CompleteCampaign(new CampaignManager.CompleteCampaignConfig { Data = node }, 3, (err, r) => done(err))));
            }
            // This is a Func rather than a value because the world map controller exists only
            // after SetMode, so each poll repeats the lookup.
            Func<CampaignMap.MapObjectController> chapterOne = () => Find<CampaignMap.MapCanvasWorldController>()?.ChapterObjects.FirstOrDefault();
            GameModeManager.Instance.SetMode(GameModeManager.GameModeType.CampaignMode, new CampaignMode.Config());
            Assert.True(Pump(() => chapterOne() != null && !WindowsManager.Instance.Fading()), "the world map did not open");
            Assert.True(chapterOne().Available, "chapter 1 did not open");
            chapterOne().SelectChapter();
            // Node objects are named with the node id followed by a space, so "c1_n1 " matches
            // chapter 1's first node and not, for example, c1_n10.
            Assert.True(Pump(() => Find<CampaignMap.MapNodeBattleController>()?.name.StartsWith("c1_n1 ") == true && !WindowsManager.Instance.Fading()), "chapter 1's map did not open");
        }
    }
}
