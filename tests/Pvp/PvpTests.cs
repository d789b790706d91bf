using System;
using System.Collections.Generic;
using System.Linq;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Client.Service;
using BELNEZA.Keystone.UI;
using Tests.Battle;
using UI;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Tests.Pvp
{
    /// <summary>PVP through PVPMode's screens, PVPService and BattleManager against the server stand-in run in-process, with
    /// the managers Core and the first scene put in place and the GameMode prefabs the host registers.</summary>
    public class PvpTests : LoggedIn
    {
        public PvpTests() : base("pvp")
        {
            Setup.FTEEnabled = false;
            Setup.fromMenu = true;
            BattleManager.PlayerAIActive = false;
            // The engine assets a battle loads, as the host registers them.
            Program.RegisterAssets();
            Program.RegisterGameModes();

            GameplayUtility.Initialize();
            var core = new GameObject("Core");
            client = core.AddComponent<BELNEZA.Keystone.Core>().GetComponent<ClientManager>();
            core.AddComponent<AudioManager>();
            core.AddComponent<AnalyticsManager>();
            core.AddComponent<SettingsManager>();
            core.AddComponent<InventoryManager>();
            core.AddComponent<ProductsManager>();
            core.AddComponent<LevelInfoList>();
            core.AddComponent<SuperCamManager>();
            core.AddComponent<GameModeManager>();
            new WindowsManager();

            LogIn(() => CharacterManager.Instance.SelectedCharacter != null);
            bool loaded = false;
            ProductsManager.Instance.GetProductsAndPrismShop((err, store) => loaded = true);
            Assert.True(Pump(() => loaded), "the store did not load");
            BattleAssets.AddTestData();
            Program.RegisterBattle();
        }

        new static bool Pump(Func<bool> done, int seconds = 20) => Player.RunUntil(done, seconds * 500, 2);

        /// <summary>Opens the PVP screen as the hub does and starts the search from its battle button.</summary>
        void FindOpponent(bool training = false)
        {
            SearchOpponent(training);
            Assert.True(Pump(() => BattleManager.Instance != null && BattleManager.Instance.BattlePhase == BattleManager.BattlePhases.FIGHT), "the battle did not start");
        }

        void SearchOpponent(bool training)
        {
            GameModeManager.Instance.SetMode(GameModeManager.GameModeType.PVPMode, new PVPMode.Config());
            Assert.True(Pump(() => UnityEngine.Object.FindObjectOfType<PVPMainController>() != null), "the PVP screen did not open");
            Player.RunFrames(60);
            var main = UnityEngine.Object.FindObjectOfType<PVPMainController>();
            if (training)
                // What the practice alert's confirm button does.
                WindowsManager.Instance.OpenWindow("UI/17.0_DailyPvp/17.4_SearchOpponent", UILayer.POPUP).GetComponent<PVPFindOpponentController>().Init(null, true);
            else
                main.OnClickBattle();
        }

        static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();

        static PVPService Pvp => ClientManager.Instance.PVPService;

        /// <summary>Waits for the post-battle screen, which opens once the match has its result.</summary>
        static void WaitForResults(int seconds) => Assert.True(Pump(() => Find<PVPPostBattleController>() != null, seconds), "the match never reached its result");

        /// <summary>The results screen's continue button: back to the PVP screen with what the match brought.</summary>
        static PVPMode.Config ContinueFromResults()
        {
            Find<PVPPostBattleController>().OnClickContinue();
            Assert.True(Pump(() => GameModeManager.Instance.CurrentModeData is PVPMode.Config), "the PVP screen did not come back");
            return (PVPMode.Config)GameModeManager.Instance.CurrentModeData;
        }

        /// <summary>It is the lead's turn and the player may tap a card.</summary>
        static bool CanPlay(ActorController lead) => ActorController.CurrentTurn == lead && lead.ActionPhase == ActorController.ActionPhases.PLAYER_ACTIONS && !lead.InAction;

        /// <summary>Waits for the post-battle screen, which opens once the match has its result; meanwhile the player's
        /// lead is played from the HUD as a player would: it taps an opponent, then its costliest attacking card it can pay
        /// for, or with none it lets the turn go to save mana.</summary>
        static void PlayToTheResult(int seconds) => Assert.True(Pump(() =>
        {
            BattleManager bm = BattleManager.Instance;
            ActorController lead = bm == null ? null : bm.GetPlayerActor(false);
            if (lead != null && CanPlay(lead))
            {
                AbilityController card = lead.EquippedAbilities.Where(a => bm.CanActorActivateAbility(lead, a) && a.AbilityBase.GetAbilityData().AbilityType != GameplayCommon.AbilityTypes.SHIELD)
                    .OrderByDescending(a => a.AbilityBase.GetAbilityData().ManaCost).FirstOrDefault();
                ActorController foe = bm.Factory.GetActorsByOwner("opponent").FirstOrDefault(a => !a.Dying);
                if (card != null && foe != null)
                {
                    bm.SelectNewTarget(foe, true);
                    bm.OnAbilitySelected(card.AbilityBase.Id);
                }
                else
                    lead.TurnTimedOut();
            }
            return Find<PVPPostBattleController>() != null;
        }, seconds), "the match never reached its result");

        [Fact]
        public void ALiveMatchAppliesTheOpponentsMoveFromTheSocketAsTheSameAbility()
        {
            lock (server.State) Account.League = 1;
            FindOpponent();
            Assert.Equal(BattleManager.FightType.PVP, BattleManager.Instance.GetFightType());
            Assert.False(Pvp.IsAsync);
            ActorController enemy = BattleManager.Instance.Factory.GetActorByOwnerAndPosition("opponent", 0);
            Assert.False(enemy.AIActive);
            var moves = new Dictionary<int, string>();
            client.Client.Socket.On("pvpAction", (socket, packet, args) =>
            {
                var move = (Dictionary<string, object>)((Dictionary<string, object>)args[1])["payload"];
                moves[Convert.ToInt32(move["turn_count"])] = (string)move["action_id"];
            });

            // The opponent's turn waits for its move; the stand-in sends it when the client checks its connection.
            Assert.True(Pump(() => enemy.CurrentAbilityUsed != null, 120), "the opponent never played a card");
            int turn = BattleManager.Instance.TurnCount;
            Assert.Equal(moves[turn], enemy.CurrentAbilityUsed.AbilityBase.Id);
            Assert.Contains(Pvp.OpponentInfo.characters[0].Selected, id => id == moves[turn]);

            // The match runs on to its result, which the server settles.
            PlayToTheResult(240);
            Assert.Equal(BattleManager.Instance.PlayerWon ? 30 : 0, Account.Trophies);
            Assert.Equal(Account.Trophies, (int)client.UserStat.Trophies);
        }

        [Fact]
        public void AnOpponentWhoQuitsEndsTheMatchAsAWin()
        {
            lock (server.State) Account.League = 1;
            FindOpponent();
            int trophies = client.UserStat.Trophies;

            server.Push("oppQuit", new Newtonsoft.Json.Linq.JObject { ["match_id"] = Pvp.MatchID });
            WaitForResults(20);

            Assert.True(BattleManager.Instance.PVPOpponentHasQuit);
            Assert.True(BattleManager.Instance.PlayerWon);
            Assert.Equal(trophies + 30, Account.Trophies);
            Assert.Equal(Account.Trophies, (int)client.UserStat.Trophies);
            Assert.Equal(1, Account.PvpWins);

            // The results screen shows the trophies the server settled and carries them back to the PVP screen.
            Assert.Equal(30, ContinueFromResults().TrophiesReceived);
        }

        [Fact]
        public void AForfeitedMatchCarriesTheStarsTheServerSettled()
        {
            FindOpponent();
            // The opponent's lead falls, but the player gives the match up before it is settled: a forfeit earns no stars.
            BattleManager.Instance.Factory.GetActorByOwnerAndPosition("opponent", 0).Kill();
            BattleManager.Instance.QuitBattle();
            WaitForResults(20);
            Assert.Equal(0, Account.PvpWins);

            Assert.Equal(0, ContinueFromResults().StarsReceived);
        }

        [Fact]
        public void AMatchIsWonWhenTheOpponentsHeroFallsThoughItsCompanionStands()
        {
            // A companion the player takes in joins the team; the opponent gets as many.
            lock (server.State) Account.Cards["comp_toto"] = 1;
            FindOpponent();
            ActorController companion = BattleManager.Instance.Factory.GetActorByOwnerAndPosition("opponent", 1);
            Assert.NotNull(companion);
            BattleManager.Instance.Factory.GetActorByOwnerAndPosition("opponent", 0).Kill();
            PlayToTheResult(60);
            Assert.True(BattleManager.Instance.PlayerWon);
            Assert.False(companion.Dead);
        }

        [Fact]
        public void AMatchOpensOnTheVSScreenAndItsFightBeginsWhenTheScreenIsDone()
        {
            SearchOpponent(false);
            Assert.True(Pump(() => Find<PVPVSController>() != null), "the VS screen did not open");
            Assert.Equal(BattleManager.BattlePhases.INTRO, BattleManager.Instance.BattlePhase);
            Assert.True(Pump(() => BattleManager.Instance.BattlePhase == BattleManager.BattlePhases.FIGHT), "the battle did not start");
            Assert.Null(Find<PVPVSController>());
        }

        /// <summary>The action ids the client sends to the match, as they go out.</summary>
        List<string> SentActions()
        {
            var acts = new List<string>();
            client.Client.Middleware.BeforeRequest(r =>
            {
                if (r.Path == "/match/act")
                    lock (acts) acts.Add((string)Newtonsoft.Json.Linq.JObject.Parse(r.BodyStr())["action_id"]);
            });
            return acts;
        }

        [Fact]
        public void ACardThatKillsTheOpponentsHeroIsSentToTheMatch()
        {
            var acts = SentActions();
            FindOpponent();
            BattleManager bm = BattleManager.Instance;
            ActorController lead = bm.GetPlayerActor(false), enemy = bm.Factory.GetActorByOwnerAndPosition("opponent", 0);
            Assert.True(Pump(() => CanPlay(lead)), "the lead's turn never came");

            // The card's hit lands after its action is sent, so the action that ends the match still goes out.
            enemy.DebugSetHealth(1);
            AbilityController card = lead.EquippedAbilities.First(a => bm.CanActorActivateAbility(lead, a) && a.AbilityBase.GetAbilityData().AbilityType != GameplayCommon.AbilityTypes.SHIELD);
            bm.SelectNewTarget(enemy, true);
            bm.OnAbilitySelected(card.AbilityBase.Id);
            WaitForResults(60);
            Assert.True(bm.PlayerWon);
            lock (acts) Assert.Equal(card.AbilityBase.Id, acts.Last());
        }

        [Fact]
        public void TheLeadsLostTurnsAreReportedToTheMatch()
        {
            var acts = SentActions();
            FindOpponent();
            BattleManager bm = BattleManager.Instance;
            ActorController lead = bm.GetPlayerActor(false), enemy = bm.Factory.GetActorByOwnerAndPosition("opponent", 0);

            // The lead's turn runs out, as the turn timer's countdown ends it.
            Assert.True(Pump(() => CanPlay(lead)), "the lead's turn never came");
            lead.TurnTimedOut();
            lock (acts) Assert.Equal(PVPService.ACTION_TIMEDOUT, acts.Last());

            // Then the opponent stuns it: its next turn is lost.
            AbilityController stun = BattleTests.GiveAbility(enemy, "test_stunner", BattleAssets.Stun, GameplayCommon.FactionTypes.ENEMY);
            bm.SelectNewTarget(lead, false);
            enemy.ActivateAbility(enemy.GetAbilityConfig(stun), stun);
            Assert.True(lead.Stunned);
            Assert.True(Pump(() => { lock (acts) return acts.Contains(PVPService.ACTION_STUNNED); }), "the lost turn was not reported");
        }

        [Fact]
        public void AnAsyncMatchCompletesWithTheTrophiesTheServerReturns()
        {
            // A player without a league is matched async.
            FindOpponent();
            Assert.Equal(BattleManager.FightType.ASYNC_PVP, BattleManager.Instance.GetFightType());
            Assert.True(Pvp.IsAsync);

            PlayToTheResult(120);
            bool won = BattleManager.Instance.PlayerWon;
            Assert.Equal(won ? 30 : 0, Account.Trophies);
            Assert.Equal(Account.Trophies, (int)client.UserStat.Trophies);
            Assert.Equal(1, (int)client.UserStat.League);
            Assert.Equal(won ? 1 : 0, InventoryManager.Instance.GetQuantity("pvp_chest_bronze_1"));
        }

        [Fact]
        public void ATrainingMatchRunsAgainstTheTrainerWithoutChangingTrophies()
        {
            FindOpponent(training: true);
            Assert.Equal(BattleManager.FightType.TRAINING, BattleManager.Instance.GetFightType());
            Assert.True(Pvp.IsTrainerMatch);
            Assert.False(Pvp.OpponentInfo.Nickname.StartsWith("ID_"), "the trainer's name is localized");

            PlayToTheResult(120);
            Assert.Equal(0, Account.Trophies);
            Assert.Equal(0, Account.PvpWins + Account.PvpStreak);
        }

        /// <summary>The PVP screen's chest slots with the chests the server holds; the first one's unlock timer started from its
        /// popup, which the player then closes.</summary>
        PVPChestSlotController[] ChestSlotsWithTheFirstUnlocking()
        {
            bool loaded = false;
            InventoryManager.Instance.GetInventory((err, inventory) => loaded = true);
            Assert.True(Pump(() => loaded));
            var display = new GameObject("PVPChests").AddComponent<PVPChestsDisplayController>();
            display.ChestSlotsGroup = new GameObject("Slots").transform;
            display.Refresh();
            PVPChestSlotController[] slots = display.ChestSlotsGroup.GetComponentsInChildren<PVPChestSlotController>();
            Assert.Equal(PVPChestSlotController.ChestState.IDLE, slots[0].State);

            slots[0].OnClickChest();
            var popup = Find<PVPChestInfoPopupController>();
            popup.OnClickStartUnlock();
            popup.Close();
            Assert.True(Pump(() => slots[0].State == PVPChestSlotController.ChestState.OPENING), "the timer did not start");
            return slots;
        }

        [Fact]
        public void AChestTimerStartedIsNotClaimableBeforeItsTime()
        {
            lock (server.State) Account.Recipes["pvp_chest_bronze_1"] = 1;
            PVPChestSlotController slot = ChestSlotsWithTheFirstUnlocking()[0];
            Assert.True(InventoryManager.Instance.GetPVPChestsConfig().TimerInProgress);

            // Opening it for free, as a READY chest is opened, is refused while the timer runs.
            ResponseError error = null;
            bool called = false;
            Product chest = ProductsManager.Instance.GetProductById("pvp_chest_bronze_1");
            ProductsManager.Instance.CallBuyProduct(chest, true, null, (err, drops) => { error = err; called = true; });
            Assert.True(Pump(() => called));
            Assert.Equal("ID_17_5_CHEST_NOT_READY", error?.message);
            Assert.Equal(1, Account.Recipes["pvp_chest_bronze_1"]);
            Assert.Equal(PVPChestSlotController.ChestState.OPENING, slot.State);
        }

        [Fact]
        public void ALockedChestBoughtOutrightLeavesTheOtherChestUnlocking()
        {
            lock (server.State)
            {
                Account.Recipes["pvp_chest_bronze_1"] = 2;
                Account.Premium = 100;
            }
            Assert.Null(Await<ResponseError>(done => client.UserService.GetUserStat(done)));
            PVPChestSlotController[] slots = ChestSlotsWithTheFirstUnlocking();
            Assert.Equal(PVPChestSlotController.ChestState.LOCKED, slots[1].State);

            // The second chest of the same kind is bought from its popup for its price.
            slots[1].OnClickChest();
            Find<PVPChestInfoPopupController>().OnClickPayToUnlock();
            Assert.True(Pump(() => { lock (server.State) return Account.Recipes["pvp_chest_bronze_1"] == 1; }), "the chest was not bought");

            lock (server.State)
                Assert.Contains(Account.Tokens, t => (string)t["ref_id"] == "pvp_chest_bronze_1");
            Assert.True(InventoryManager.Instance.GetPVPChestsConfig().TimerInProgress);
            Assert.Equal(PVPChestSlotController.ChestState.OPENING, slots[0].State);
        }
    }
}
