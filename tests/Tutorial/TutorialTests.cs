using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using BELNEZA.Client;
using BELNEZA.FTE;
using BELNEZA.FTE.UI;
using BELNEZA.Keystone.UI;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Tests.Tutorial
{
    /// <summary>The tutorial from the host's start with --fte (Setup.FTEEnabled), the host's set-up and its player's taps,
    /// against the server stand-in run in-process.</summary>
    public class TutorialTests : IDisposable
    {
        readonly GameServer.Server server;
        readonly string device = Path.Combine(Path.GetTempPath(), "tutorial-test-" + Guid.NewGuid().ToString("N"));
        readonly string uri = ClientManager.GetURI();
        readonly string cwd = Directory.GetCurrentDirectory();
        readonly bool fte = Setup.FTEEnabled;
        readonly bool movie = Setup.hasIntroMoviePlayed;

        public TutorialTests()
        {
            // The server finds 001_UI/Resources above the current folder, also when the build is elsewhere.
            Directory.SetCurrentDirectory(RepoRoot());
            server = GameServer.Server.Start(0);
            ClientManager.SetURI(server.BaseUrl);
            Setup.FTEEnabled = true;
        }

        public void Dispose()
        {
            FtueManager.Instance.Destroy();
            Player.Reset();
            server.Stop();
            ClientManager.SetURI(uri);
            ClientErrorManager.FatalErrorActive = false;
            Setup.FTEEnabled = fte;
            Setup.hasIntroMoviePlayed = movie;
            BattleManager.PlayerAIActive = false;
            Directory.SetCurrentDirectory(cwd);
        }

        static string RepoRoot([CallerFilePath] string file = "") => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(file), "..", ".."));

        GameServer.Player Account => server.State.Player;

        string[] Completed()
        {
            lock (server.State) return Account != null ? Account.CompletedFte.ToArray() : new string[0];
        }

        /// <summary>Starts the game on this device as the host does, and plays until done.</summary>
        bool Start(Func<bool> done)
        {
            FtueManager.Instance.Destroy();
            Player.Reset();
            Application.SetPersistentDataPath(device);
            Program.RegisterGameModes();
            Program.RegisterAssets();
            Program.RegisterScreens();
            Program.RegisterBattle();
            Program.RegisterTutorial();
            Program.BuildBootScene();
            return Play(done);
        }

        /// <summary>Plays as the host's player (consent, then the tutorial's taps) until done.</summary>
        bool Play(Func<bool> done)
        {
            bool consented = false;
            return Player.RunUntil(() =>
            {
                if (!consented) consented = Program.AcceptConsent();
                global::Tutorial.Play(Completed());
                return done();
            }, 30 * 300, 1);
        }

        static bool Fighting() => BattleManager.Instance != null && BattleManager.Instance.BattlePhase == BattleManager.BattlePhases.FIGHT;

        /// <summary>The campaign node of the battle being fought.</summary>
        static string Node() => (GameModeManager.Instance.CurrentModeData as BattleMode.ModeData)?.SelectedCampaign?.ID;

        [Fact]
        public void ANewPlayersTutorialRunsByTapsAndASecondStartSkipsWhatWasCompleted()
        {
            // A new player has no tutorial list: the intro movie, the story's intro, then the first battle with its
            // tutorial lines, each tapped.
            Setup.hasIntroMoviePlayed = false;
            Assert.True(Start(() => BattleManager.Instance != null && FtueManager.Instance.InTutorial), "the tutorial's battle did not start");
            Assert.True(Setup.hasIntroMoviePlayed, "the intro movie did not play");
            // The battle is won by the cards tapped as prompted: its checkpoint is on the server, the next battle starts.
            Assert.True(Play(() => Node() == "c0_n2" && Fighting()), "the tutorial's first battle was not won");
            Assert.Contains("fte_battle_01", Completed());
            Assert.False(FtueManager.Instance.InTutorial);

            // The same player starts again: no movie, and neither the won battle nor the completed tutorial comes back.
            Setup.hasIntroMoviePlayed = false;
            Assert.True(Start(Fighting), "the second start did not reach the battle");
            Assert.False(Setup.hasIntroMoviePlayed);
            Assert.Equal("c0_n2", Node());
            Assert.False(FtueManager.Instance.InTutorial);
            Assert.Null(UnityEngine.Object.FindObjectOfType<FTEDialogController>());
        }
    }
}
