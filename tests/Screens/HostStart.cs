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

        protected HostStart()
        {
            Directory.SetCurrentDirectory(RepoRoot());
            Player.Reset();
            Application.SetPersistentDataPath(Path.Combine(Path.GetTempPath(), "screens-test-" + Guid.NewGuid().ToString("N")));
            ClientErrorManager.FatalErrorActive = false;
            Setup.FTEEnabled = false;
            Server = GameServer.Server.Start(0);
            ClientManager.SetURI(Server.BaseUrl);
            Program.RegisterGameModes();
            Program.RegisterAssets();
            Program.RegisterScreens();
            Program.RegisterBattle();
            Program.BuildBootScene();
            bool consented = false;
            Assert.True(Player.RunUntil(() =>
            {
                var consent = UnityEngine.Object.FindObjectOfType<ConsentController>();
                if (!consented && consent != null && !WindowsManager.Instance.Fading())
                {
                    consent.ConsentToggle.isOn = true;
                    consent.OnSelected();
                    consent.OnClick();
                    consented = true;
                }
                return AtHub();
            }, 30 * 300), "the hub was not reached");
            Player.RunFrames(60);
        }

        public void Dispose()
        {
            Player.Reset();
            Server.Stop();
            ClientManager.SetURI(uri);
            ClientErrorManager.FatalErrorActive = false;
            Directory.SetCurrentDirectory(cwd);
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
