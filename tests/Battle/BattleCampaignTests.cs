using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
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
    /// <summary>A campaign battle against the server stand-in run in-process: started on the server, lost, completed.</summary>
    public class BattleCampaignTests : IDisposable
    {
        readonly GameServer.Server server;
        readonly ClientManager client;
        readonly string uri = ClientManager.GetURI();
        readonly string cwd = Directory.GetCurrentDirectory();

        public BattleCampaignTests()
        {
            Directory.SetCurrentDirectory(RepoRoot());
            Player.Reset();
            BattleAssets.UseRepositoryResources();
            Application.SetPersistentDataPath(Path.Combine(Path.GetTempPath(), "battle-campaign-" + Guid.NewGuid().ToString("N")));
            ClientErrorManager.FatalErrorActive = false;
            Setup.OfflineMode = false;
            Setup.fromMenu = true;
            Setup.FTEEnabled = false;
            BattleManager.PlayerAIActive = true;
            Program.RegisterAssets();

            server = GameServer.Server.Start(0);
            ClientManager.SetURI(server.BaseUrl);
            var core = new GameObject("ClientManager");
            UnityEngine.Object.DontDestroyOnLoad(core);
            core.AddComponent<MainThreadManager>();
            core.AddComponent<BELNEZA.AssetManager>();
            core.AddComponent<LocalizationManager>();
            core.AddComponent<GamedataManager>();
            client = core.AddComponent<ClientManager>();
            core.AddComponent<AudioManager>();
            core.AddComponent<AnalyticsManager>();
            core.AddComponent<BELNEZA.Telemetry.TelemetryManager>();
            core.AddComponent<InventoryManager>();
            core.AddComponent<CharacterManager>();
            core.AddComponent<CampaignManager>();
            core.AddComponent<LevelInfoList>();
            core.AddComponent<SuperCamManager>();
            core.AddComponent<GameModeManager>();
            new WindowsManager();

            client.Connect();
            Assert.True(Player.RunUntil(() => client.IsClientReady, 1000, 10), "login did not finish");
            BattleAssets.AddTestData();
            Program.RegisterGameModes();
            Program.RegisterBattle();
        }

        public void Dispose()
        {
            Setup.fromMenu = false;
            BattleManager.PlayerAIActive = false;
            Time.timeScale = 1f;
            Player.Reset();
            server.Stop();
            ClientManager.SetURI(uri);
            ClientErrorManager.FatalErrorActive = false;
            Directory.SetCurrentDirectory(cwd);
        }

        static string RepoRoot([CallerFilePath] string file = "") => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(file), "..", ".."));

        /// <summary>The lion the player owns, on the server and in CharacterManager, with its class's mandatory card and two more selected.</summary>
        void GiveLion()
        {
            var hero = new JObject
            {
                ["_id"] = "h-lion", ["gamedata_id"] = "lion", ["level"] = 10, ["xp"] = 0, ["evo"] = "lion_evo_0",
                ["abilities"] = new JArray(new[] { "lion_courageousclaw", "lion_strike", "lion_guard" }.Select(a => new JObject { ["id"] = a, ["level"] = 1 })),
                ["sel_abilities"] = new JArray("lion_courageousclaw", "lion_strike", "lion_guard"),
                ["sel_companions"] = new JArray(), ["gems"] = new JArray(), ["skins"] = new JArray(), ["rainbow_used_health"] = 0,
            };
            lock (server.State) server.State.Player.Characters.Add(hero);
            CharacterManager.Instance.Characters.Add(JsonConvert.DeserializeObject<Character>(hero.ToString()));
            CharacterManager.Instance.SelectCharacterById("lion");
        }

        /// <summary>The lion's battle on node c0_n1, started on the server as the campaign map starts it.</summary>
        BattleMode.ModeData StartNode()
        {
            GiveLion();
            var campaigns = CampaignManager.Instance;
            bool listed = false, opened = false, started = false;
            // As the campaign map does: the progress, then the chapter's nodes.
            campaigns.GetOverallProgress((err, list) => { Assert.Null(err); listed = true; });
            Assert.True(Player.RunUntil(() => listed, 1000, 10));
            campaigns.GetNodesForChapterAndDifficulty(0, 1, (err, chapter) => { Assert.Null(err); opened = true; });
            Assert.True(Player.RunUntil(() => opened, 1000, 10));
            BattleMode.ModeData data = BattleTests.CampaignBattle("c0_n1", 10);
            campaigns.StartCampaign(data.SelectedCampaign, (err, drops) => { Assert.Null(err); started = true; });
            Assert.True(Player.RunUntil(() => started, 1000, 10));
            return data;
        }

        [Fact]
        public void LostCampaignBattlePaysWhatTheDataGivesForALoss()
        {
            BattleMode.ModeData data = StartNode();
            BattleManager bm = BattleTests.StartBattle(data);
            int soft;
            lock (server.State) soft = server.State.Player.Soft;

            foreach (ActorController actor in bm.Factory.ActorPool.Where(a => a.OwnerID == "player").ToList()) actor.Kill();
            global::UI.RevivePopupController revive = null;
            Assert.True(Player.RunUntil(() => (revive = UnityEngine.Object.FindObjectOfType<global::UI.RevivePopupController>()) != null, 3000, 5), "no revive offered");
            revive.OnClickGiveUp();

            Assert.True(Player.RunUntil(() => { lock (server.State) return server.State.Player.Soft != soft; }, 3000, 5), "the loss was not reported");
            lock (server.State)
            {
                Assert.Equal(soft + data.SelectedCampaign.CurrencyLose, server.State.Player.Soft);
                Assert.Equal(data.SelectedCampaign.CharacterLoseXP, (int)server.State.Player.Characters.OfType<JObject>().First(h => (string)h["gamedata_id"] == "lion")["xp"]);
            }
            Assert.True(CampaignManager.Instance.GetNodeStars(0, 1, 1) < 1, "the lost node got stars");
        }
    }
}
