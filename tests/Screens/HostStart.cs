using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using BELNEZA.Client;
using BELNEZA.Keystone.UI;
using UI;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Tests.Screens
{
    /// <summary>The program as the host starts it (its registration and first scene, the server stand-in), brought to
    /// the hub with the consent popup accepted as a player does; the screens' tests go on from there.</summary>
    public abstract class HostStart : IDisposable
    {
        protected readonly GameServer.Server Server;
        readonly string cwd = Directory.GetCurrentDirectory();
        readonly string uri = ClientManager.GetURI();
        readonly string data;
        // Setup's JsonConfig sets Newtonsoft's global settings: restored for the tests that follow.
        readonly Func<Newtonsoft.Json.JsonSerializerSettings> json = Newtonsoft.Json.JsonConvert.DefaultSettings;

        protected HostStart()
        {
            Directory.SetCurrentDirectory(RepoRoot());
            Player.Reset();
            data = Path.Combine(Path.GetTempPath(), "screens-test-" + Guid.NewGuid().ToString("N"));
            Application.SetPersistentDataPath(data);
            // The analytics SDK's stored config names a closed port: its events stay in this test's folder, and it gets
            // no signature that would make it send (and read files) in later tests' folders.
            string conf = Path.Combine(data, "CYLETIX-dev", "Conf");
            Directory.CreateDirectory(conf);
            File.WriteAllText(Path.Combine(conf, "cyletix_conf.json"),
                File.ReadAllText(Path.Combine("002_CyletixUnityNxSignal", "Resources", "config.json")).Replace("127.0.0.1:5080", "127.0.0.1:" + ClosedPort()));
            ClientErrorManager.FatalErrorActive = false;
            Setup.FTEEnabled = false;
            Server = GameServer.Server.Start(0);
            ClientManager.SetURI(Server.BaseUrl);
            Program.RegisterGameModes();
            Program.RegisterAssets();
            Program.RegisterScreens();
            Program.RegisterTutorial();
            Program.RegisterBattle();
            Program.RegisterCampaignMap();
            Program.BuildBootScene();
            bool consented = false;
            Assert.True(Player.RunUntil(() =>
            {
                if (!consented) consented = Program.AcceptConsent();
                return AtHub();
            }, 30 * 300), "the hub was not reached");
            Player.RunFrames(60);
        }

        public void Dispose()
        {
            // The server goes first, and the client's answers to its closing run now, not in the next test's frames.
            Server.Stop();
            Player.RunFrames(30);
            // The SDK saves events on its own threads: let it save this test's before the next test moves its folder.
            string events = Path.Combine(data, "CYLETIX-dev", "Data");
            for (int saved = -1, waits = 0; waits < 20 && Directory.GetFiles(events).Length != saved; waits++)
            {
                saved = Directory.GetFiles(events).Length;
                System.Threading.Thread.Sleep(300);
            }
            Player.Reset();
            Newtonsoft.Json.JsonConvert.DefaultSettings = json;
            ClientManager.SetURI(uri);
            ClientErrorManager.FatalErrorActive = false;
            Directory.SetCurrentDirectory(cwd);
        }

        static int ClosedPort()
        {
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            int port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        static string RepoRoot([CallerFilePath] string file = "") => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(file), "..", ".."));

        protected static bool AtHub() => GameModeManager.Instance != null && GameModeManager.Instance.CurrentModeType == GameModeManager.GameModeType.MainMode
            && Find<HubContainerController>() != null && !WindowsManager.Instance.Fading();

        protected static bool Pump(Func<bool> done, int frames = 30 * 60) => Player.RunUntil(done, frames, 1);

        /// <summary>The shown component of a type, if any.</summary>
        protected static T Find<T>() where T : Component =>
            UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(c => c.gameObject.activeInHierarchy);
    }
}
