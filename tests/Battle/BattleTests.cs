/*
 * Runs battles offline and in-process through GameModeManager, BattleMode and BattleManager, on
 * the shipped game data plus a test stun, its family and a mana-storm hazard. BattleAssets locates
 * the resources and loads that data. The constructor resets Player, gives each test its own
 * persistent-data folder, seeds the rolls and adds the core managers, and only then loads data and
 * registers modes. Dispose undoes the static switches. Helpers build campaign data, start a
 * battle, find actors by side and position, force abilities and record relayed events. Each test
 * checks one battle rule with them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BELNEZA;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using BELNEZA.Keystone.DynamicAI;
using BELNEZA.Keystone.UI;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Tests.Battle
{
    /// <summary>The shipped data, with a test stun and hazard added; the battle's assets are the host's (Program.RegisterBattle).</summary>
    static class BattleAssets
    {
        /// <summary>The build folder may lie outside the repository: the resources are found from this file.</summary>
        internal static void UseRepositoryResources([System.Runtime.CompilerServices.CallerFilePath] string file = "")
        {
            // CallerFilePath makes this the path of this source file, so two levels up from
            // tests/Battle is the repository folder. Example: repo/tests/Battle/BattleTests.cs
            // gives repo/001_UI/Resources.
            string resources = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(file), "..", "..", "001_UI", "Resources"));
            // Inserting at index 0 puts this root ahead of the others. The Contains check keeps
            // the call, made by every test, from adding it twice.
            if (!Resources.Roots.Contains(resources)) Resources.Roots.Insert(0, resources);
        }

        /// <summary>
        /// Both BattleTests and BattleCampaignTests read the game data through this property.
        /// </summary>
        internal static GamedataWrapper Data => GamedataManager.Instance.Gamedata;

        // ------------------------------------------------------------------ data

        internal const string Stun = "test_stun", ManaStorm = "test_mana_storm";

        internal static void AddTestData()
        {
            // The shipped JSON is parsed into a new object and edited there. The text asset itself
            // is left as it was.
            JObject data = JObject.Parse(((TextAsset)Resources.Load("gamedata")).text);
            ((JArray)data["properties"]["items"]).Add(JObject.FromObject(new Dictionary<string, object>
            {
                ["id"] = Stun, ["fam"] = "stun", ["mtyp"] = "ADD", ["ptyp"] = "AILMENT", ["tid"] = "stun", ["base_pow"] = 1, ["max_pow"] = 4,
                ["hitval"] = 100, ["attribute"] = "str", ["att_bas"] = 100, ["att_mult"] = 100, ["att_src"] = "", ["dur"] = 1, ["stack"] = 0,
                ["hitchance"] = 100, ["crit_rate"] = 0, ["crit_dmg"] = 0, ["precise"] = true, ["modable"] = true, ["mid"] = 0, ["mwt"] = 0, ["mmod"] = 0,
            }));
            ((JArray)data["families"]["items"]).Add(JObject.FromObject(new Dictionary<string, object>
            {
                ["id"] = "stun", ["class"] = "stun", ["callout"] = "", ["fid"] = "ID_FAMILY_STUN_NAME", ["showmod"] = false, ["icon"] = new[] { "stun" }, ["desc"] = "ID_FAMILY_STUN_DESC",
            }));
            ((JArray)data["hazards"]["items"]).Add(JObject.FromObject(new Dictionary<string, object>
            {
                ["id"] = ManaStorm, ["fid"] = "ID_HAZARD_MANA_STORM", ["icon"] = "", ["family"] = "", ["hpbar"] = "", ["htype"] = "FILL_MANA", ["tid"] = "", ["mod"] = 5, ["dur"] = 1, ["tfilter"] = "opponent",
            }));
            // The whole edited set is reloaded through GamedataManager.Load. It must return true,
            // or the constructor of every test that calls this fails.
            Assert.True(GamedataManager.Instance.Load(data.ToString(), "battle-tests", null, ""));
        }
    }

    /// <summary>Battles run by BattleMode and BattleManager on the shipped game data, offline.</summary>
    public class BattleTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own folder from a new GUID, so persistent data saved by one
        /// test is not read by another.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "battle-tests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Every Unity log message is gathered here. OnLog and the tests' assertions both lock the
        /// list before touching it.
        /// </summary>
        readonly List<string> log = new List<string>();

        public BattleTests()
        {
            // Player is reset here and again in Dispose, so no frame-runner state carries over
            // between tests.
            Player.Reset();
            BattleAssets.UseRepositoryResources();
            Application.SetPersistentDataPath(dir);
            Application.logMessageReceived += OnLog;
            // This class never logs in: offline mode keeps its battles off the server, unlike
            // BattleCampaignTests.
            Setup.OfflineMode = true;
            Setup.fromMenu = true;
            Setup.FTEEnabled = false;
            BattleManager.PlayerAIActive = true;
            // Hits, misses and critical hits are rolled from this seed, as a PVP match's are: every run fights alike.
            RandomUtility.SetSeed(1);
            Program.RegisterAssets();

            // The managers are components on one Core object that is kept through scene loads.
            // They are added before AddTestData and the registrations, which use their Instance.
            var core = new GameObject("Core");
            UnityEngine.Object.DontDestroyOnLoad(core);
            core.AddComponent<AssetManager>();
            core.AddComponent<ClientManager>();
            core.AddComponent<GamedataManager>();
            core.AddComponent<LocalizationManager>();
            core.AddComponent<CharacterManager>();
            core.AddComponent<LevelInfoList>();
            core.AddComponent<AudioManager>();
            core.AddComponent<SuperCamManager>();
            core.AddComponent<GameModeManager>();
            core.AddComponent<BELNEZA.Telemetry.TelemetryManager>();
            // WindowsManager is constructed directly rather than added as a component.
            new WindowsManager();

            BattleAssets.AddTestData();
            Program.RegisterGameModes();
            Program.RegisterBattle();
        }

        void OnLog(string message, string stack, LogType type)
        {
            lock (log) log.Add(message);
        }

        static GamedataWrapper Data => BattleAssets.Data;
        /// <summary>
        /// These aliases let the tests write Stun and ManaStorm without the BattleAssets prefix.
        /// </summary>
        const string Stun = BattleAssets.Stun, ManaStorm = BattleAssets.ManaStorm;

        public void Dispose()
        {
            // Unhooking the handler stops later tests' messages from landing in this instance's
            // list.
            Application.logMessageReceived -= OnLog;
            Setup.OfflineMode = false;
            Setup.fromMenu = false;
            BattleManager.PlayerAIActive = false;
            Time.timeScale = 1f;
            Player.Reset();
            // The folder stays in the temp folder: the analytics SDK's threads may still save this test's events into it.
        }

        // ------------------------------------------------------------------ battles

        internal static Character Hero(string id, int level = 1)
        {
            // Creates the hero at the given level, adds it to CharacterManager and selects it by
            // id. Each test calls this before StartBattle.
            var c = Character.CreateById(id, level);
            CharacterManager.Instance.Characters.Add(c);
            CharacterManager.Instance.SelectCharacterById(id);
            return c;
        }

        /// <summary>
        /// Same as the overload below, with the companion at level 1.
        /// </summary>
        internal static BattleMode.ModeData CampaignBattle(string campaignId, params string[] extraEnemies) => CampaignBattle(campaignId, 1, extraEnemies);

        internal static BattleMode.ModeData CampaignBattle(string campaignId, int companionLevel, params string[] extraEnemies)
        {
            // The node's battle supplies the scene, the hazards and the enemies from
            // GetAdjustedEnemies(1). Extra enemies are appended at level 1 after them, so on c0_n1
            // an added wolf stands at opponent position 1, behind the monkey.
            CampaignData campaign = Data.Campaign.FindByPK(campaignId);
            BattleData battle = campaign.GetBattle();
            List<Character> enemies = battle.GetAdjustedEnemies(1);
            foreach (string e in extraEnemies) enemies.Add(Character.CreateEnemyById(e, 1));
            // ConstructWaves splits the combined enemy list into the battle's waves. Tests may
            // still change the companions, hazards or waves before starting.
            return new BattleMode.ModeData
            {
                LevelID = battle.SceneID,
                HazardIDs = new List<string>(battle.Hazards),
                SelectedCampaign = campaign,
                Companions = new List<Character> { Character.CreateEnemyById("comp_toto", companionLevel) },
                Waves = BattleMode.ConstructWaves(enemies),
            };
        }

        /// <summary>Starts the battle as the game does and runs frames until the fight begins.</summary>
        internal static BattleManager StartBattle(BattleMode.ModeData data, bool holdTurns = false)
        {
            // SetMode hands the data to BattleMode, which builds the BattleManager this method
            // waits for.
            GameModeManager.Instance.SetMode(GameModeManager.GameModeType.BattleMode, data);
            // 30 * 60 allows sixty seconds, on the same 30-per-second scale RunUntilOver uses.
            Assert.True(Player.RunUntil(() => BattleManager.Instance != null && BattleManager.Instance.BattlePhase == BattleManager.BattlePhases.FIGHT, 30 * 60), "the fight never began");
            // The first turn starts on the next frame; holding turns keeps the actors waiting.
            BattleManager.Instance.PauseTurns = holdTurns;
            return BattleManager.Instance;
        }

        /// <summary>
        /// The battle counts as over once BattleManager is gone or its state has left RUNNING.
        /// Seconds are multiplied by 30 for Player.RunUntil, so RunUntilOver(900) passes 27000.
        /// </summary>
        internal static bool RunUntilOver(int seconds) => Player.RunUntil(() => BattleManager.Instance == null || BattleManager.Instance.BattleState != BattleManager.BattleStates.RUNNING, 30 * seconds);

        /// <summary>
        /// Factory.Inactive is searched as well as ActorPool, so an actor outside the pool is still
        /// found. First throws when no actor of that owner stands at that position.
        /// </summary>
        static ActorController Actor(string owner, int position) => BattleManager.Instance.Factory.ActorPool.Concat(BattleManager.Instance.Factory.Inactive).First(a => a.OwnerID == owner && a.PositionIndex == position);

        /// <summary>Records what BattleManager relays.</summary>
        class Relay : IBattleManagerListener
        {
            /// <summary>
            /// Events holds every relayed event, in order, from the moment the relay is registered.
            /// </summary>
            public readonly List<BattleManager.BattleManagerEventArgs> Events = new List<BattleManager.BattleManagerEventArgs>();
            public void OnBattleManagerEvent(BattleManager.BattleManagerEventArgs args) => Events.Add(args);
            /// <summary>
            /// Keeps the ACTOR-category events of one kind and casts their Args. The query is lazy,
            /// so each call, even inside a RunUntil condition, sees the events recorded so far.
            /// </summary>
            public IEnumerable<ActorController.ActorEventArgs> Actor(ActorController.ActorEvents e) => Events
                .Where(a => a.BattleManagerEventCategory == BattleManager.BattleManagerEventCategories.ACTOR && a.ActorEvent == e)
                .Select(a => (ActorController.ActorEventArgs)a.Args);
        }

        /// <summary>The actor uses the ability on target, as an AI or a PVP action does, and plays it out (its move's hit lands).</summary>
        static void Use(ActorController source, string abilityId, ActorController target)
        {
            // GetAbility looks the ability up by id on the actor, and a missing id fails here.
            AbilityController ability = source.GetAbility(abilityId);
            Assert.NotNull(ability);
            // The target is chosen through BattleManager first, because ActivateAbility is given
            // only the config and the ability.
            BattleManager.Instance.SelectNewTarget(target, false);
            source.ActivateAbility(source.GetAbilityConfig(ability), ability);
            // The ability counts as played out once the actor is no longer InAction. 30 * 5 allows
            // five seconds.
            Assert.True(Player.RunUntil(() => !source.InAction, 30 * 5), "the ability did not end");
        }

        /// <summary>A test ability of the given property, added to the actor like a hazard's ability.</summary>
        internal static AbilityController GiveAbility(ActorController actor, string id, string property, GameplayCommon.FactionTypes faction)
        {
            // The ability lives on its own GameObject, parented to the actor without keeping its
            // world position.
            var go = new GameObject(id);
            go.transform.SetParent(actor.transform, false);
            var ability = go.AddComponent<AbilityController>();
            // No move or animation runs, so nothing has to finish before the property acts.
            ability.ActivateMoveAndAnim = false;
            ability.AbilityFactionType = faction;
            ability.AbilityTargetType = GameplayCommon.TargetTypes.SINGLE;
            // Its property starts when it is activated (it plays no move).
            var started = new PropertyController { ID = property };
            started.ActivationTriggers.Add(new BridaRio.Trigger { EventCategory = BattleManager.BattleManagerEventCategories.ABILITY, AbilityEvent = AbilityController.AbilityEvents.ACTIVATE });
            ability.PropertyControllers.Add(started);
            // Init gives the ability enemy_monkey_attack's data at level 1, so the actor uses it
            // under that id. This is why the stun test calls Use with enemy_monkey_attack on the
            // lion.
            ability.Init(BELNEZA.Client.Model.Ability.ValueOf(Data.Abilities.FindByPK("enemy_monkey_attack"), 1), actor);
            // Both the ability and its property register for BattleManager's events, because the
            // property is started by the relayed ACTIVATE event.
            ability.RegisterForEvents(BattleManager.Instance);
            ability.PropertyControllers[0].RegisterForEvents(BattleManager.Instance);
            // Adding the ability to AbilityControllers lists it with the actor's own abilities.
            actor.AbilityControllers.Add(ability);
            return ability;
        }

        [Fact]
        public void CampaignBattleRunsTurnsWithTheAIOnBothSidesToAResult()
        {
            Hero("lion", 10);
            // Three extra enemies on c0_n2 with a level-10 hero and companion make a two-wave
            // battle.
            BattleManager bm = StartBattle(CampaignBattle("c0_n2", 10, "enemy_monkey", "enemy_monkey", "enemy_wolf"));
            Assert.Equal(BattleManager.FightType.TYPE_NORMAL, bm.GetFightType());
            Assert.Equal(2, bm.WaveCount);
            // Lion and Toto against the first wave of three.
            Assert.Equal(5, bm.Factory.ActorPool.Count);

            // 900 seconds allows a long AI-versus-AI battle to finish.
            Assert.True(RunUntilOver(900), "the battle never ended");
            Assert.Equal(BattleManager.BattleStates.RESULTS, bm.BattleState);
            // Whichever side won, the loser must be all dead and the winner not, so the check
            // holds for a defeat as well as a victory.
            Assert.True(bm.AreAllDead(bm.PlayerWon ? "opponent" : "player"));
            Assert.False(bm.AreAllDead(bm.PlayerWon ? "player" : "opponent"));
            Assert.True(bm.TurnCount > 4);

            // The battle's log lines start with "[Battle] ", and these checks look for turns,
            // ability uses, damage and the result.
            lock (log)
            {
                Assert.Contains(log, l => l.StartsWith("[Battle] Turn "));
                Assert.Contains(log, l => l.Contains(" uses lion_"));
                Assert.Contains(log, l => l.Contains(" uses enemy_"));
                Assert.Contains(log, l => l.Contains(" takes ") && l.Contains(" damage"));
                Assert.Contains(log, l => l.StartsWith("[Battle] Victory") || l.StartsWith("[Battle] Defeat"));
                // A second-wave line is required only on a win, because a defeat can come before
                // the second wave.
                if (bm.PlayerWon) Assert.Contains(log, l => l.StartsWith("[Battle] Wave 2/2"));
            }
        }

        [Fact]
        public void TheHudShowsTheLeadsHandAndATapOnACardPlaysIt()
        {
            // With the player AI off, the lion waits for a tap instead of playing its own turn.
            BattleManager.PlayerAIActive = false;
            Hero("lion", 20);
            var data = CampaignBattle("c0_n1");
            // Without the companion, the lion is the only player actor, so the HUD's hand is its
            // hand alone.
            data.Companions.Clear();
            BattleManager bm = StartBattle(data);
            Assert.NotNull(bm.BattleHud);
            ActorController lion = Actor("player", 0);
            // Buttons are collected including inactive ones, keeping only those bound to an
            // ability. The sorted ids are compared, so the order on the HUD does not matter.
            var buttons = bm.BattleHud.GetComponentsInChildren<global::UI.AbilityButtonBattleController>(true).Where(b => b.GetAbilityController() != null).ToList();
            Assert.Equal(lion.EquippedAbilities.Select(a => a.AbilityBase.Id).OrderBy(id => id), buttons.Select(b => b.GetAbilityController().AbilityBase.Id).OrderBy(id => id));

            // On the lion's turn its cards light up; a tap plays the card.
            Assert.True(Player.RunUntil(() => buttons.Any(b => b.CanClick()), 30 * 60), "no card became playable");
            Assert.True(bm.BattleHud.HudVisible);
            var card = buttons.First(b => b.CanClick());
            // A pointer down followed by a pointer up, with no event data, is what a tap sends.
            card.OnPointerDown(null);
            card.OnPointerUp(null);
            Assert.Same(card.GetAbilityController(), lion.CurrentAbilityUsed);
            // Example: with the lion as actor and lion_strike as the card, the expected line
            // starts with "[Battle] ", the actor's string, " uses lion_strike".
            lock (log) Assert.Contains(log, l => l.StartsWith("[Battle] " + lion + " uses " + card.GetAbilityController().AbilityBase.Id));
        }

        [Fact]
        public void AbilityDamageGoesThroughTheShieldThenHealth()
        {
            Hero("lion");
            BattleManager bm = StartBattle(CampaignBattle("c0_n1"), holdTurns: true);
            var relay = new Relay();
            // The relay is registered after the fight began, so it records only what follows.
            bm.RegisterBattleEventHandler(relay);
            ActorController lion = Actor("player", 0), monkey = Actor("opponent", 0);

            int health = lion.Health;
            Use(monkey, "enemy_monkey_attack", lion);
            // Single requires that the attack produced exactly one DAMAGED event.
            ActorController.ActorEventArgs hit = relay.Actor(ActorController.ActorEvents.DAMAGED).Single();
            Assert.Same(lion, hit.Source);
            Assert.Equal("dmg_basic", hit.OutputInfo.PropertyID);
            // OutputValue is negative for damage: an output of -12 means 12 damage, and health
            // must drop by exactly 12.
            int damage = -hit.OutputInfo.OutputValue;
            Assert.True(damage > 0);
            Assert.Equal(health - damage, (int)lion.Health);

            // The guard's shield takes the hit first; only what is left reaches health.
            Use(lion, "lion_guard", lion);
            // The guard's shield is read only after Use has waited for the ability to end.
            int shield = lion.Shield;
            Assert.True(shield > 0);
            health = lion.Health;
            relay.Events.Clear();
            Use(monkey, "enemy_monkey_attack", lion);
            int second = -relay.Actor(ActorController.ActorEvents.DAMAGED).Single().OutputInfo.OutputValue;
            // Example: with 40 health, a 10 shield and a 15-point hit, the shield absorbs 10 and
            // health drops by 5 to 35. The shield then reads 0.
            Assert.Equal(health - (second - shield), (int)lion.Health);
            Assert.Equal(0, (int)lion.Shield);
        }

        [Fact]
        public void TwoLeadersAloneFightToAResultWithTheirClassesMandatoryCards()
        {
            // As in an async or training PVP match: a leader on each side, no companions, the AI playing both.
            Hero("lion");
            var data = CampaignBattle("c0_n1");
            data.Companions.Clear();
            // The single wave holds one level-1 tinman, created as a hero rather than an enemy.
            data.Waves = BattleMode.ConstructWaves(new List<Character> { Character.CreateById("tinman", 1) });
            BattleManager bm = StartBattle(data);
            // Each leader must carry its class's MANDATORY_ABILITY without any hand-picked cards.
            Assert.Contains(Actor("player", 0).EquippedAbilities, a => a.AbilityBase.Id == LionClass.MANDATORY_ABILITY);
            Assert.Contains(Actor("opponent", 0).EquippedAbilities, a => a.AbilityBase.Id == TinmanClass.MANDATORY_ABILITY);

            Assert.True(RunUntilOver(900), "the battle never ended");
            // InRange includes both ends, so a battle of 2 to 60 turns passes.
            Assert.InRange(bm.TurnCount, 2, 60);
            lock (log)
            {
                Assert.Contains(log, l => l.Contains(" uses " + LionClass.MANDATORY_ABILITY) || l.Contains(" uses " + TinmanClass.MANDATORY_ABILITY));
                Assert.Contains(log, l => l.StartsWith("[Battle] Victory") || l.StartsWith("[Battle] Defeat"));
            }
        }

        [Fact]
        public void StunnedActorLosesItsNextTurn()
        {
            Hero("lion");
            BattleManager bm = StartBattle(CampaignBattle("c0_n1"), holdTurns: true);
            var relay = new Relay();
            bm.RegisterBattleEventHandler(relay);
            ActorController lion = Actor("player", 0), monkey = Actor("opponent", 0);

            // The ENEMY faction lets the given stun ability aim at the monkey on the other side.
            GiveAbility(lion, "test_stunner", Stun, GameplayCommon.FactionTypes.ENEMY);
            // The lion plays the given ability under enemy_monkey_attack's id, so the test stun is
            // what lands on the monkey.
            Use(lion, "enemy_monkey_attack", monkey);
            Assert.True(monkey.Stunned);
            // The PROPERTY ACTIVATED event shows the stun property itself fired, not only the
            // ability.
            Assert.Contains(relay.Events, e => e.BattleManagerEventCategory == BattleManager.BattleManagerEventCategories.PROPERTY && e.PropertyEvent == PropertyController.PropertyEvents.ACTIVATED);

            // The monkey's next turn is lost; the stun then wears off.
            bm.PauseTurns = false;
            // Turns are released here, and the monkey's stunned turn is reported as
            // TURN_READY_STUNNED.
            Assert.True(Player.RunUntil(() => relay.Actor(ActorController.ActorEvents.TURN_READY_STUNNED).Any(), 30 * 60));
            Assert.Same(monkey, relay.Actor(ActorController.ActorEvents.TURN_READY_STUNNED).First().Source);
            // No ABILITY_STARTED from the monkey up to this point shows that its stunned turn
            // played nothing.
            Assert.DoesNotContain(relay.Actor(ActorController.ActorEvents.ABILITY_STARTED), a => a.Source == monkey);
            // The stun lasts one turn, so the monkey must be free once its turn completes.
            Assert.True(Player.RunUntil(() => relay.Actor(ActorController.ActorEvents.TURN_COMPLETED).Any(a => a.Source == monkey), 30 * 60));
            Assert.False(monkey.Stunned);
        }

        [Fact]
        public void AKilledCastersEffectsOnItselfEndWithItAndOthersGoOn()
        {
            Hero("lion");
            BattleManager bm = StartBattle(CampaignBattle("c0_n1"), holdTurns: true);
            ActorController lion = Actor("player", 0);
            AbilityController ability = GiveAbility(lion, "test_stunner", Stun, GameplayCommon.FactionTypes.ENEMY);
            // Two lasting effects the ability cast on the lion: one aimed at its source, one at a single target.
            var own = new ECFXController { ID = "test_own", Target = GameplayCommon.TargetTypes.SOURCE, SelfCastOnly = true, Persistent = true };
            var other = new ECFXController { ID = "test_other", Target = GameplayCommon.TargetTypes.SINGLE, SelfCastOnly = true, Persistent = true };
            ability.ECFXActions.AddRange(new[] { own, other });
            // Both effects are activated directly on the lion, without going through a turn.
            own.Activate(new List<ActorController> { lion });
            other.Activate(new List<ActorController> { lion });
            // The local function finds an effect by its spawned name "ec_<id>_default". Single
            // throws if none or more than one exists.
            FX Effect(string id) => UnityEngine.Object.FindObjectsOfType<FX>().Single(f => f.name == "ec_" + id + "_default");
            Assert.True(Effect("test_own").loop && Effect("test_other").loop);

            lion.Kill();

            // Kill does not make the lion Dead at once, so the test waits for it before checking
            // the effects.
            Assert.True(Player.RunUntil(() => lion.Dead, 30 * 10), "the lion did not die");
            // The effect aimed at its source stops looping with the dead caster, while the
            // single-target one keeps looping.
            Assert.False(Effect("test_own").loop);
            Assert.True(Effect("test_other").loop);
        }

        [Fact]
        public void HazardFillsManaOnItsSidesTurnsOnly()
        {
            Hero("lion");
            var data = CampaignBattle("c0_n1");
            // The hazard is added to the node's own hazards rather than replacing them.
            data.HazardIDs.Add(ManaStorm);
            BattleManager bm = StartBattle(data);
            var relay = new Relay();
            bm.RegisterBattleEventHandler(relay);

            // Each turn fills 2 mana; the storm makes it 5 on the opponent's turns while it lasts.
            Assert.True(Player.RunUntil(() => relay.Actor(ActorController.ActorEvents.TURN_READY).Count() >= 4 || bm.BattleState != BattleManager.BattleStates.RUNNING, 30 * 120));
            var fills = relay.Actor(ActorController.ActorEvents.MANA_FILLED).ToList();
            Assert.Contains(fills, f => f.Source.OwnerID == "opponent" && f.IntAmount == 5);
            Assert.Contains(fills, f => f.Source.OwnerID == "player" && f.IntAmount == 2);
            Assert.DoesNotContain(fills, f => f.Source.OwnerID == "player" && f.IntAmount == 5);
            // Assert.Same requires the running hazard to hold the very data object loaded for
            // ManaStorm, not a copy.
            Assert.Same(HazardManager.GetFirstHazard().HazardData, Data.Hazards.FindByPK(ManaStorm));
        }

        /// <summary>A trigger listening for DAMAGED fires on the relayed event of any actor.</summary>
        class Counter : ITriggerListener
        {
            /// <summary>
            /// Payloads records each time the trigger fires, in order.
            /// </summary>
            public readonly List<BridaRio.Trigger.TriggerPayload> Payloads = new List<BridaRio.Trigger.TriggerPayload>();
            public void OnTriggered(BridaRio.Trigger.TriggerPayload payload) => Payloads.Add(payload);
        }

        [Fact]
        public void BridaRioTriggerReactsToARelayedEvent()
        {
            Hero("lion");
            BattleManager bm = StartBattle(CampaignBattle("c0_n1"), holdTurns: true);
            ActorController lion = Actor("player", 0), monkey = Actor("opponent", 0);
            // ReceiveLocalEventsOnly off lets the trigger hear relayed events. A TriggerThreshold
            // of 2 makes it fire on the second DAMAGED event.
            var trigger = new BridaRio.Trigger
            {
                EventCategory = BattleManager.BattleManagerEventCategories.ACTOR,
                ActorEvent = ActorController.ActorEvents.DAMAGED,
                ReceiveLocalEventsOnly = false,
                TriggerThreshold = 2,
            };
            var counter = new Counter();
            // The counter is the trigger's listener and the lion its owner.
            trigger.Init(counter, lion, null);

            Use(monkey, "enemy_monkey_attack", lion);
            // After one hit the threshold of 2 is not met yet, so no payload has arrived.
            Assert.Empty(counter.Payloads);
            Use(monkey, "enemy_monkey_attack", lion);
            // The second hit fires the trigger exactly once, and the payload names the damaged
            // lion as Initiator.
            BridaRio.Trigger.TriggerPayload payload = Assert.Single(counter.Payloads);
            Assert.Same(trigger, payload.TriggerSource);
            Assert.Equal(ActorController.ActorEvents.DAMAGED, payload.EventData.ActorEvent);
            Assert.Same(lion, payload.EventData.Initiator);

            // After Unitialize, two more hits would reach the threshold again, but no payload may
            // arrive.
            trigger.Unitialize(counter);
            Use(monkey, "enemy_monkey_attack", lion);
            Use(monkey, "enemy_monkey_attack", lion);
            Assert.Single(counter.Payloads);
        }

        [Fact]
        public void AIPicksTheAbilityAndTargetItsSchemesWeighHighest()
        {
            Hero("lion");
            BattleManager bm = StartBattle(CampaignBattle("c0_n1", "enemy_wolf"), holdTurns: true);
            ActorController lion = Actor("player", 0), monkey = Actor("opponent", 0), wolf = Actor("opponent", 1);
            // With 10 mana the lion can afford any of its abilities, so mana does not narrow the
            // ability scheme's choice.
            lion.CurrentMana = 10;

            // Strike takes more of the enemies' health than guard: the ability scheme weighs it highest.
            var abilities = (AIAbilityTaskResult)AIManager.Instance.StartTask<AIGetAbilityTask>(new AIActorInterest(lion));
            Assert.True(abilities.WeightedInterests.Count >= 2);
            // Whatever GetClosestInterest(100) picks must carry the highest weight in the ability
            // scheme.
            var best = abilities.GetClosestInterest<AIAbilityInterest>(100);
            Assert.Equal(abilities.WeightedInterests.Max(w => w.Value), abilities.WeightedInterests[best]);
            Assert.Equal(GameplayCommon.AbilityTypes.COMBAT, best.Ability.AbilityBase.GetAbilityData().AbilityType);

            // The wounded wolf weighs most as a target.
            wolf.Health = 60;
            var targets = (AITargetTaskResult)AIManager.Instance.StartTask<AIGetTargetTask>(new AIAbilityInterest(best.Ability));
            Assert.Same(wolf, targets.GetClosestInterest<AIActorInterest>(100).Actor);
            // The wolf is restored and the monkey wounded, so the choice must follow the health
            // and not the position.
            wolf.Health = wolf.MaxHealth;
            monkey.Health = 30;
            targets = (AITargetTaskResult)AIManager.Instance.StartTask<AIGetTargetTask>(new AIAbilityInterest(best.Ability));
            Assert.Same(monkey, targets.GetClosestInterest<AIActorInterest>(100).Actor);
        }

        [Fact]
        public void AfterTheOpponentsPvpMoveThePlayersTargetIsThePlayersChoiceAgain()
        {
            Hero("lion");
            BattleManager bm = StartBattle(CampaignBattle("c0_n1", "enemy_wolf"), holdTurns: true);
            ActorController lion = Actor("player", 0), monkey = Actor("opponent", 0), wolf = Actor("opponent", 1);
            // true marks this as the player's own choice of target.
            bm.SelectNewTarget(wolf, true);

            // The opponent's move from the match aims at the lion; once it is over the player aims at the wolf again.
            int health = lion.Health;
            // The PVP action names both actors by UniqueGameID: the monkey as the one acting and
            // the lion as the target.
            bm.DoPVPAbility(new BELNEZA.Client.Service.PVPAction { pos_index = monkey.UniqueGameID, action_id = "enemy_monkey_attack", target = lion.UniqueGameID });
            Assert.True(Player.RunUntil(() => !monkey.InAction, 30 * 5));
            Assert.True(lion.Health < health);
            // The monkey's move aimed at the lion, yet the player's chosen wolf must be the target
            // again and flagged as Targeted.
            Assert.Same(wolf, bm.GetCurrentlyTargetedActor());
            Assert.True(wolf.Targeted);
        }

        [Fact]
        public void AnOpponentsHealOnItsOwnSideLeavesThePlayersCardsOnTheirTarget()
        {
            Hero("lion");
            BattleManager bm = StartBattle(CampaignBattle("c0_n1", "comp_glinda"), holdTurns: true);
            var relay = new Relay();
            bm.RegisterBattleEventHandler(relay);
            ActorController monkey = Actor("opponent", 0), glinda = Actor("opponent", 1);
            // The monkey is the player's chosen target, which the opponent's heal must leave in
            // place.
            bm.SelectNewTarget(monkey, true);

            // On her turn the wounded Glinda's AI heals her own side, aiming at herself.
            glinda.Health = 60;
            glinda.CurrentMana = 10;
            glinda.StartTurn();
            bm.PauseTurns = false;
            Assert.True(Player.RunUntil(() => relay.Actor(ActorController.ActorEvents.TURN_COMPLETED).Any(a => a.Source == glinda), 30 * 10), "Glinda's turn did not end");
            Assert.True(glinda.Health > 60);
            // Glinda aimed at herself, but the player's last target must still be the monkey.
            Assert.Same(monkey, bm.GetLastTargetOfPC());
        }

        [Fact]
        public void ARainbowRoadBattleStartsTheHeroWithItsCarriedHealthAndLeavesItTheDamageTaken()
        {
            Hero("lion");
            var data = CampaignBattle("c0_n1");
            // As an event battle, the lion's health is taken from the carried health used, which
            // is set to 25.
            data.IsEventBattle = true;
            data.Companions.Clear();
            EventBattleUtility.SetCharacterHealthUsed("lion", 25);
            BattleManager bm = StartBattle(data, holdTurns: true);
            ActorController lion = Actor("player", 0), monkey = Actor("opponent", 0);
            // Example: with a MaxHealth of 200 and 25 used, the lion starts at 175.
            Assert.Equal(lion.MaxHealth - 25, (int)lion.Health);

            Use(monkey, "enemy_monkey_attack", lion);
            int left = lion.Health;
            Assert.True(left < lion.MaxHealth - 25);
            // Killing the only monkey wins the wave once turns are released.
            monkey.Kill();
            bm.PauseTurns = false;
            Assert.True(Player.RunUntil(() => bm.BattleState != BattleManager.BattleStates.RUNNING, 30 * 10), "the wave was not won");
            Assert.True(bm.PlayerWon);
            // Health used is stored as MaxHealth minus the health left: if the lion ends at 160 of
            // 200, 40 is stored.
            Assert.Equal(lion.MaxHealth - left, EventBattleUtility.GetCharacterHealthUsed("lion"));
        }
    }
}
