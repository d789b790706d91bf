using System;
using System.IO;
using System.Runtime.CompilerServices;
using BELNEZA.Client;
using BELNEZA.Keystone.UI;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Tests
{
    /// <summary>The start the jobs' tests share: each test gets fresh engine state, its own player data and its own server
    /// stand-in on a free port; the class puts the client's object in place and logs in; Dispose puts all back.</summary>
    public abstract class LoggedIn : IDisposable
    {
        protected readonly GameServer.Server server;
        protected ClientManager client;
        readonly string uri = ClientManager.GetURI();
        readonly string cwd = Directory.GetCurrentDirectory();
        readonly bool fte = Setup.FTEEnabled;

        /// <param name="job">names the test's player data folder.</param>
        protected LoggedIn(string job)
        {
            // The server and the engine find 001_UI/Resources above the current folder, also when the build is elsewhere.
            Directory.SetCurrentDirectory(RepoRoot());
            Player.Reset();
            Application.SetPersistentDataPath(Path.Combine(Path.GetTempPath(), job + "-test-" + Guid.NewGuid().ToString("N")));
            ClientErrorManager.FatalErrorActive = false;
            server = GameServer.Server.Start(0);
            ClientManager.SetURI(server.BaseUrl);
        }

        /// <summary>The client's object as Core and Setup put it in place: MainThreadManager, AssetManager,
        /// LocalizationManager and ClientManager, then the job's managers in their order, and the window manager.</summary>
        protected GameObject ClientObject(params Type[] managers)
        {
            var core = new GameObject("ClientManager");
            core.AddComponent<MainThreadManager>();
            core.AddComponent<BELNEZA.AssetManager>();
            core.AddComponent<LocalizationManager>();
            client = core.AddComponent<ClientManager>();
            foreach (Type manager in managers)
                core.AddComponent(manager);
            new WindowsManager();
            return core;
        }

        /// <summary>Connects and waits for the login and for what the job waits for with it.</summary>
        protected void LogIn(Func<bool> ready = null)
        {
            client.Connect();
            Assert.True(Pump(() => client.IsClientReady && (ready == null || ready())), "login did not finish");
        }

        public virtual void Dispose()
        {
            // A tutorial a test started ends with it.
            BELNEZA.FTE.FtueManager.Instance.Destroy();
            Setup.FTEEnabled = fte;
            Setup.fromMenu = false;
            Player.Reset();
            server.Stop();
            ClientManager.SetURI(uri);
            ClientErrorManager.FatalErrorActive = false;
            Directory.SetCurrentDirectory(cwd);
        }

        static string RepoRoot([CallerFilePath] string file = "") => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(file), ".."));

        protected static bool Pump(Func<bool> done, int seconds = 10) => Player.RunUntil(done, seconds * 100, 10);

        protected GameServer.Player Account => server.State.Player;

        /// <summary>Runs a call that answers through a callback and waits for the answer.</summary>
        protected static T Await<T>(Action<Action<T>> call) where T : class
        {
            T result = null;
            bool called = false;
            call(r => { result = r; called = true; });
            Assert.True(Pump(() => called), "no answer");
            return result;
        }
    }
}
