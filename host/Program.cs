// The host: plays the part of Unity's player. It starts the game server's stand-in on 127.0.0.1, builds the first
// scene ("Boot": the ClientManager object with Setup, BootUI with BootScript), registers the GameMode prefabs
// (Resources/GameMode/<name>: a GameObject carrying that mode's class) and runs frames, printing the game's log.
// --ci: exit 1 unless the hub (MainMode with HubContainerController) is reached. --fte: start with the tutorial, tapped
// through as a player (host/Tutorial.cs).
// --frames N: how many frames to run at most. --tour: once at the hub, visit the hub's jobs (host/Tour.cs) and report.
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.StandIn;

static partial class Program
{
    static int Main(string[] args)
    {
        bool ci = args.Contains("--ci");
        int frameArg = Array.IndexOf(args, "--frames");
        int maxFrames = frameArg >= 0 ? int.Parse(args[frameArg + 1]) : 30 * 300;
        // The analytics SDK's own settings (Resources/config) name port 5080 on this machine.
        var server = GameServer.Server.Start(PortFree(5080) ? 5080 : FreePort());
        string uri = "http://127.0.0.1:" + server.Port;
        Environment.SetEnvironmentVariable("SERVER_URI", uri);
        Application.SetPersistentDataPath(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "standin-player-" + Guid.NewGuid().ToString("N")));
        Console.WriteLine("[host] server stand-in on " + uri);

        // The developer launcher's switch (SelectorMenu): without --fte the game starts without the tutorial,
        // whose dialogues and battles wait for a player's taps.
        Setup.FTEEnabled = args.Contains("--fte");
        // Hits and critical hits are rolled from a fixed seed, as a PVP match's are: every run of the tutorial fights alike.
        if (Setup.FTEEnabled) BELNEZA.RandomUtility.SetSeed(1);
        RegisterGameModes();
        RegisterAssets();
        RegisterScreens();
        RegisterTutorial();
        RegisterBattle();
        RegisterCampaignMap();
        BuildBootScene();

        var last = GameModeManager.GameModeType.Undefined;
        bool consentAccepted = false;
        string titleText = "";
        bool reached = Player.RunUntil(() =>
        {
            var gm = GameModeManager.Instance;
            if (gm != null && gm.CurrentModeType != last)
            {
                last = gm.CurrentModeType;
                Console.WriteLine("[host] mode: " + last);
            }
            var title = UnityEngine.Object.FindObjectOfType<UI.TitleScreenController>();
            if (title != null && title.LoadingText != null && title.LoadingText.text != titleText)
            {
                titleText = title.LoadingText.text;
                Console.WriteLine("[host] title screen: " + titleText);
            }
            if (!consentAccepted && AcceptConsent())
            {
                Console.WriteLine("[host] consent popup shown: accepted it");
                consentAccepted = true;
            }
            if (Setup.FTEEnabled)
            {
                string[] completed;
                lock (server.State) completed = server.State.Player != null ? server.State.Player.CompletedFte.ToArray() : new string[0];
                Tutorial.Play(completed);
            }
            return gm != null && gm.CurrentModeType == GameModeManager.GameModeType.MainMode
                && UnityEngine.Object.FindObjectOfType<UI.HubContainerController>() != null
                && !(Setup.FTEEnabled && !Tutorial.Done);
        }, maxFrames, 1);

        Player.RunFrames(150);
        Console.WriteLine(reached ? "[host] hub reached: MainMode with HubContainerController" : "[host] hub NOT reached; last mode " + last);
        if (reached && args.Contains("--tour")) Tour.Run();
        server.Stop();
        return ci && !reached ? 1 : 0;
    }

    /// <summary>Like a player, taps the consent popup's toggle and its button once the loading view has faded in;
    /// true when it did.</summary>
    internal static bool AcceptConsent()
    {
        var consent = UnityEngine.Object.FindObjectOfType<BELNEZA.Keystone.UI.ConsentController>();
        if (consent == null || BELNEZA.Keystone.UI.WindowsManager.Instance.Fading()) return false;
        consent.ConsentToggle.isOn = true;
        consent.OnSelected();
        consent.OnClick();
        return true;
    }

    static bool PortFree(int port)
    {
        try { var l = new TcpListener(IPAddress.Loopback, port); l.Start(); l.Stop(); return true; }
        catch (SocketException) { return false; }
    }

    static int FreePort()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    /// <summary>Each GameModeType whose class exists becomes the prefab Resources/GameMode/&lt;name&gt;.</summary>
    internal static void RegisterGameModes()
    {
        var asm = typeof(GameModeManager).Assembly;
        foreach (var name in Enum.GetNames(typeof(GameModeManager.GameModeType)))
        {
            var type = asm.GetType(name);
            if (type == null || !typeof(GameMode).IsAssignableFrom(type)) continue;
            var prefab = GameObject.CreatePlaceholder(name);
            Resources.Register("GameMode/" + name, prefab);
            prefab.AddComponent(type);
            // The modes whose prefab carries its screen's controller too.
            if (name == "GuildMode") prefab.AddComponent<UI.GuildMainController>();
            if (name == "FizzChatMode") prefab.AddComponent<UI.FizzMainController>();
        }
    }

    /// <summary>Assets whose set-up the game relies on beyond blank art.</summary>
    internal static void RegisterAssets()
    {
        // The hub scene's art is not here: only the blank anchors the hub code looks up by name.
        UnityEngine.SceneManagement.SceneManager.RegisterSceneBuilder("Hubx_merged", () =>
        {
            new GameObject("HubTreeNode");
            new GameObject("Gacha_Stage");
        });
        // The generic alert: a title, a message and three buttons with their labels.
        var alert = GameObject.CreatePlaceholder("GenericPopupDialogue");
        Resources.Register("ui_bundle/UI/Windows/GenericPopupDialogue", alert);
        var alertController = alert.AddComponent<BELNEZA.Keystone.UI.AlertController>();
        for (int i = 0; i < 3; i++)
        {
            var button = new GameObject("Button" + i, typeof(UnityEngine.UI.Button));
            button.transform.SetParent(alert.transform, false);
            new GameObject("Label", typeof(TMPro.TextMeshProUGUI)).transform.SetParent(button.transform, false);
            alertController.ActionButtons.Add(button.GetComponent<UnityEngine.UI.Button>());
        }

        // The audio mixer: one category per AudioManager.AudioType, in that order.
        var mix = GameObject.CreatePlaceholder("audio_mix");
        Resources.Register("audio_bundle/audio_mix", mix);
        mix.AddComponent<AudioMix>().AudioCategories = Enum.GetValues(typeof(AudioManager.AudioType)).Cast<object>().Select(_ => new AudioCategory()).ToArray();
    }

    /// <summary>The first scene: what Setup, BootScript and KeyManager look up by name.</summary>
    internal static void BuildBootScene()
    {
        var boot = new GameObject("BootUI");
        boot.SetActive(false);
        GameObject Child(GameObject parent, string name, params Type[] components)
        {
            var go = new GameObject(name, components);
            go.transform.SetParent(parent.transform, false);
            return go;
        }
        var script = boot.AddComponent<BootScript>();
        var canvas = Child(boot, "BootCanvas", typeof(Canvas), typeof(CanvasGroup));
        script.BootCanvas = canvas.GetComponent<Canvas>();
        script.FXContainer = Child(boot, "FXContainer").transform;
        script.ContinueButton = Child(canvas, "ContinueButton", typeof(UnityEngine.UI.Button));
        script.LogoSplash = Child(canvas, "LogoSplash");
        foreach (var popup in new[] { "PopupWifi", "PopupPermissions", "PopupNoConnection", "PopupMediaRequired", "KoreaTerms", "KoreaTermsCheckBoxes", "KoreaTermsMustAgree" })
            Child(canvas, popup);
        Child(Child(canvas, "FileBar"), "BarTexture", typeof(UnityEngine.UI.Image));
        var overall = Child(canvas, "OverallBar");
        Child(overall, "BarTexture", typeof(UnityEngine.UI.Image));
        Child(overall, "Text", typeof(UnityEngine.UI.Text));

        // The texts shown before any game data is loaded (boot and connection errors).
        var offlineLoc = new GameObject("offline_loc_en").AddComponent<BootOfflineLoc>();
        offlineLoc.locData = Resources.Load<TextAsset>("OfflineData/offline_loc_en");

        var clientManager = new GameObject("ClientManager");
        clientManager.AddComponent<Setup>();
        boot.SetActive(true);
    }
}
