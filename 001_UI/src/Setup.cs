using mattmc3.dotmore.Collections.Generic;
using Fabric.Crashlytics;
using System;
using System.Collections;
using System.Collections.Generic;
using BELNEZA;
using Debug = BELNEZA.Debug;
using BELNEZA.Client;
using BELNEZA.Client.Service;
using BELNEZA.Keystone;
using BELNEZA.Keystone.UI;
using UnityEngine;

public class Setup : MonoBehaviour {
    public static bool LoadPrototypeArena;
    public static bool LoadQuickStart;
    public static bool LoadAutomation;
    public static bool LoadBattleSim;
    public static bool LoadDemo;
    public static bool LoadPrototypeOnStart = true;
    public static bool ReconnectMatch = true;
    public static bool OfflineMode;
    public static bool fromMenu;
    public static bool mainGame;
    public static bool ForceHTTP;
    public static bool ForceSocketIO;
    public static bool AttributionReady;
    public static bool FacebookLogin;
    public static bool GameCenterLogin;
    public static bool GodMode;
    public static bool ShowAllQuests;
    public static bool enableTelemetry = true;
    public static bool ServerDebugSlowAndErrorsEnabled;
    public static bool useOldHub;
    public static bool hasIntroMoviePlayed;
    public static bool inactiveEnvironment;
    public static bool isPointingToGreenEnv;
    public static string DebugLocale = string.Empty;
    public static bool FTEEnabled = true;
    public static string DebugUser = string.Empty;

    private System.Action tosDelegate;

    private void Awake() {
        Screen.autorotateToPortrait = false;
    }

    // Use this for initialization
    void Start() {
        JsonConfig.Initialize();
        GameplayUtility.Initialize();
        Crashlytics.SetKeyValue("Build Number", BuildInfo.Number.ToString());

        fromMenu = true;

        Shader.DisableKeyword("EDITOR");
        Shader.EnableKeyword("RUNTIME");

        DontDestroyOnLoad(gameObject);
        Screen.sleepTimeout =(int) SleepTimeout.NeverSleep;
        Application.targetFrameRate = 30;
        gameObject.AddComponent<MoviePlayer>();
        Utils.RegisterComponent<BELNEZA.Keystone.Core>(gameObject);
        PlatformHelper.Initialize();

        Application.logMessageReceived += HandleLog;

        LocalizationManager.Instance.Initialize();
        Localization[] _locals = FindObjectsOfType<Localization>();
        for (int i = 0; i < _locals.Length; i++) {
            _locals[i].Refresh();
        }

        Utils.RegisterComponent<DownloadObbOriginal>(gameObject);
    }

    public void PlaySplashCoroutine() {
        StartCoroutine(PlaySplash());
    }

    public void ToSAccept() {
        tosDelegate();
    }

    public void ValidateToS(System.Action cb) {
        tosDelegate = cb;
        if (LocalizationManager.Locale == "kr" && PlayerPrefs.GetInt("TOSGood") != 1) {
            GameObject _boot = GameObject.Find("BootUI");
            _boot.GetComponent<BootScript>().ShowToS();
        } else {
            ToSAccept();
        }
    }

    public void LetsGo() {
        LocalizationManager.Instance.Initialize();
        ValidateToS(() => {
            GameObject _boot = GameObject.Find("BootUI");
            if (_boot != null) {
                Destroy(_boot);
            }
            PlayerPrefs.Save();
            StartCoroutine(BeginSetup());
        });
    }

    public void OnDestroy() {
        fromMenu = false;
        Shader.DisableKeyword("RUNTIME");
        Shader.EnableKeyword("EDITOR");
    }

    public static bool ShouldCallServer() {
        return !OfflineMode && !LoadQuickStart && !LoadAutomation;
    }

    IEnumerator PlaySplash() {
        GameObject _boot = GameObject.Find("BootUI");
        _boot.GetComponent<BootScript>().LogoSplash.gameObject.SetActive(true);
        yield return new WaitForSeconds(2f);
        _boot.GetComponent<BootScript>().LogoSplash.gameObject.SetActive(false);
        LetsGo();
    }

    private void CheckOfflineConsent() {
        var isConsentGiven = PlayerPrefs.GetInt("Consent", 0);
        if (isConsentGiven == 0) {
            var popupWindow = BELNEZA.Keystone.UI.WindowsManager.Instance.OpenWindow("UI/Windows/ConsentPopupDialogue", BELNEZA.Keystone.UI.UILayer.POPUP);
            if (popupWindow != null) {
                var popupController = popupWindow.GetComponent<BELNEZA.Keystone.UI.ConsentController>();
                popupController.SetUp(OnAcceptConsent);
            }
        }
        else {
            StartGame();
        }
    }

    private void OnAcceptConsent() {
        PlayerPrefs.SetInt("Consent", 1);
        ClientManager.offlineConsentSessionValid = true;
        StartGame();
    }

    IEnumerator BeginSetup() {
        Screen.sleepTimeout = (int)SleepTimeout.NeverSleep;
        Utils.RegisterComponent<RenderManager>(gameObject);

        if (!OfflineMode) {
            Utils.RegisterComponent<LoginManager>(gameObject);
        }
        yield return StartCoroutine(AssetManager.Instance.LoadBundleAsync("shaders_bundle"));
        yield return StartCoroutine(AssetManager.Instance.LoadBundleAsync("ui_bundle"));
        WindowsManager _WM = new WindowsManager();

        // Create a basic game mode to begin with
        Utils.RegisterComponent<GameModeManager>(gameObject);
        UI.TitleScreenController.autoLogin = false;
        GameModeManager.Instance.SetMode(GameModeManager.GameModeType.TitleScreenMode);

        while (!GameModeManager.Instance.GameModeObject) {
            yield return null;
        }

        StartAdjust();

        Helpshift.HelpshiftSdk.getInstance().install();
        KeyManager.Initialize();

        Utils.RegisterComponent<CacheManager>(gameObject);
        Utils.RegisterComponent<DownloadManager>(gameObject);
        Utils.RegisterComponent<AchievementsManager>(gameObject);
        Utils.RegisterComponent<AnalyticsManager>(gameObject);
        Utils.RegisterComponent<StatsManager>(gameObject);
        Utils.RegisterComponent<SettingsManager>(gameObject);
        Utils.RegisterComponent<InventoryManager>(gameObject);
        Utils.RegisterComponent<ProfileManager>(gameObject);
        Utils.RegisterComponent<EventManager>(gameObject);
        Utils.RegisterComponent<ChatManager>(gameObject);
        Utils.RegisterComponent<LevelInfoList>(gameObject);
        Utils.RegisterComponent<ReplayManager>(gameObject);
        Utils.RegisterComponent<FizzManager>(gameObject);
        Utils.RegisterComponent<ProductsManager>(gameObject);

        CheckOfflineConsent();
        yield return null;
    }

    private void StartGame() {
        if (LoadPrototypeOnStart) {
            UI.TitleScreenController.autoLogin = true;
            GameModeManager.Instance.GameModeObject.SendMessage("Refresh", SendMessageOptions.DontRequireReceiver);
        }
        else {
            AuthenticateAndroid.checkSignInDeclined = true;
            LoginManager.Instance.Login(null);
        }
    }

    void StartAdjust() {
        com.adjust.sdk.AdjustEnvironment _env = com.adjust.sdk.AdjustEnvironment.Sandbox;
#if UNITY_IOS || UNITY_ANDROID
        _env = com.adjust.sdk.AdjustEnvironment.Production;
#endif
        string token = string.Empty;
        token = "ADJUST_APP_TOKEN";
        com.adjust.sdk.AdjustConfig adjustConfig = new com.adjust.sdk.AdjustConfig(
            token,
            _env
        );

        bool _logAdjust = true;
        if (_env == com.adjust.sdk.AdjustEnvironment.Production) {
            _logAdjust = false; //force no adjust log in 2.9 without testing on live build
        }
        _logAdjust = false;
        if (_logAdjust) {
            adjustConfig.setLogLevel(com.adjust.sdk.AdjustLogLevel.Debug);
        } else {
            adjustConfig.setLogLevel(com.adjust.sdk.AdjustLogLevel.Assert);
        }

        // Launch a delay to give SDK's time to retrieve data.
        adjustConfig.setDelayStart(5);

        // Add a callback to get updated attribution information.
        adjustConfig.setAttributionChangedDelegate(attributionChangedDelegate, "Adjust");

        // Call start last, after you assign any other optional settings.
        com.adjust.sdk.Adjust.start(adjustConfig);

        com.adjust.sdk.AdjustEvent _event = new com.adjust.sdk.AdjustEvent("ADJUST_EVENT_LOGIN");
        com.adjust.sdk.Adjust.trackEvent(_event);
        Debug.LogError("Login event");
        //ADD EVENTS FOR FIRST LAUNCH, ELSE LAUNCH
        int _firstLaunch = PlayerPrefs.GetInt("FirstLaunch", 0);
        if (_firstLaunch == 0) {
            _event = new com.adjust.sdk.AdjustEvent("ADJUST_EVENT_INSTALL");
            com.adjust.sdk.Adjust.trackEvent(_event);
            PlayerPrefs.SetInt("FirstLaunch", 1);
            PlayerPrefs.Save();
            Debug.LogError("Install event");
        } else {
            _event = new com.adjust.sdk.AdjustEvent("ADJUST_EVENT_LAUNCH");
            com.adjust.sdk.Adjust.trackEvent(_event);
            Debug.LogError("Launch event");
        }
    }

    // Method will be called with changed attribution information.
    public void attributionChangedDelegate(com.adjust.sdk.AdjustAttribution attribution) {
        AttributionReady = true;
    }

    IEnumerator CheckSubsystems() {
        Crashlytics.SetKeyValue("Build Server", ClientManager.GetURI());
        LoginManager.Instance.AppendLog(LocalizationManager.Instance.Localize("ID_SET_1_STEP_16"));
        yield return StartCoroutine(AssetManager.Instance.LoadBundleAsync("audio_bundle"));
        yield return StartCoroutine(AssetManager.Instance.LoadBundleAsync("audiostream_bundle"));
        yield return StartCoroutine(AssetManager.Instance.LoadBundleAsync("fx_bundle"));
        yield return StartCoroutine(AssetManager.Instance.LoadBundleAsync("characters_bundle"));
        yield return StartCoroutine(AssetManager.Instance.LoadBundleAsync("abilities_bundle"));
        yield return StartCoroutine(AssetManager.Instance.LoadBundleAsync("abilityicons_bundle"));
        yield return StartCoroutine(AssetManager.Instance.LoadBundleAsync("dialog_bundle"));
        LoginManager.Instance.AppendLog(LocalizationManager.Instance.Localize("ID_SET_1_STEP_17"));
        yield return StartCoroutine(AssetManager.Instance.LoadBundleAsync("gameplay_bundle"));
        yield return StartCoroutine(AssetManager.Instance.LoadBundleAsync("commonscenetextures_bundle"));
        yield return StartCoroutine(AssetManager.Instance.LoadBundleAsync("chaptermap_textures_bundle"));
        Utils.RegisterComponent<AudioManager>(gameObject);
        Utils.RegisterComponent<SuperCamManager>(gameObject);

        // Preloading abilities debuffs and cards helps prevent slowdowns in battle
        // But we can't preload everything because we'd run out of memory
        // So we have granular control over it instead
        AssetManager.Instance.LoadAllAssetsFromBundle("abilities_bundle", AssetManager.AssetStorage.PERMANENT);
        AudioManager.Instance.LoadAudioBank("UI");
        AudioManager.Instance.LoadAudioBank("UI_FX");
        UI.UIManager.LoadPrefab("UI/7.0_Abilities/7.3.1_CardView", instantiate: false, storage: AssetManager.AssetStorage.PERMANENT);
        UI.UIManager.LoadPrefab("UI/7.0_Abilities/17.3.3_CompanionCardView", instantiate: false, storage: AssetManager.AssetStorage.PERMANENT);
        UI.UIManager.LoadPrefab("UI/1.0_Results/1.3.1_EnemyInfo", instantiate: false, storage: AssetManager.AssetStorage.PERMANENT);
        UI.UIManager.LoadSprite("UI/CommonIcons/Card/card_ring_basic", storage: AssetManager.AssetStorage.PERMANENT);
        UI.UIManager.LoadSprite("UI/CommonIcons/Card/card_ring", storage: AssetManager.AssetStorage.PERMANENT);
        UI.UIManager.LoadSprite("UI/CommonIcons/Card/card_button_frame_basic", storage: AssetManager.AssetStorage.PERMANENT);
        UI.UIManager.LoadSprite("UI/CommonIcons/Card/card_button_frame", storage: AssetManager.AssetStorage.PERMANENT);
        UI.UIManager.LoadPrefab("UI/Hud/AbilityCardView", instantiate: false, storage: AssetManager.AssetStorage.PERMANENT);
        UI.UIManager.LoadPrefab("UI/CommonIcons/Card/banner_rarity_01", instantiate: false, storage: AssetManager.AssetStorage.PERMANENT);
        UI.UIManager.LoadPrefab("UI/CommonIcons/Card/banner_rarity_02", instantiate: false, storage: AssetManager.AssetStorage.PERMANENT);
        UI.UIManager.LoadPrefab("UI/CommonIcons/Card/banner_rarity_03", instantiate: false, storage: AssetManager.AssetStorage.PERMANENT);
        UI.UIManager.LoadPrefab("UI/CommonIcons/Card/banner_rarity_04", instantiate: false, storage: AssetManager.AssetStorage.PERMANENT);
        UI.UIManager.LoadPrefab("UI/CommonIcons/Card/banner_rarity_05", instantiate: false, storage: AssetManager.AssetStorage.PERMANENT);
        UI.UIManager.LoadPrefab("UI/Hud/StatusEffectCardIcon", instantiate: false, storage: AssetManager.AssetStorage.PERMANENT);
        UI.UIManager.LoadPrefab("UI/1.0_Results/0.3_TeamLevelUp", instantiate: false, storage: AssetManager.AssetStorage.PERMANENT);
        UI.UIManager.LoadPrefab("UI/7.0_Abilities/Card_Ability", instantiate: false, storage: AssetManager.AssetStorage.PERMANENT);
        UI.UIManager.LoadPrefab("UI/7.0_Abilities/Card_Companion", instantiate: false, storage: AssetManager.AssetStorage.PERMANENT);
        UI.UIManager.LoadPrefab("UI/7.0_Abilities/Button_Ability", instantiate: false, storage: AssetManager.AssetStorage.PERMANENT);
        UI.UIManager.LoadPrefab("UI/7.0_Abilities/Button_Companion", instantiate: false, storage: AssetManager.AssetStorage.PERMANENT);
        UI.UIManager.LoadSprite("UI/CommonIcons/Card/card_bar_green", storage: AssetManager.AssetStorage.PERMANENT);
        UI.UIManager.LoadSprite("UI/CommonIcons/Card/icon_arrow_upgrade_green", storage: AssetManager.AssetStorage.PERMANENT);
        UI.UIManager.LoadSprite("UI/CommonIcons/Card/card_bar_blue", storage: AssetManager.AssetStorage.PERMANENT);
        UI.UIManager.LoadSprite("UI/CommonIcons/Card/icon_arrow_upgrade_blue", storage: AssetManager.AssetStorage.PERMANENT);
        UI.UIManager.LoadPrefab("UI/ItemCards/GemCard", instantiate: false, storage: AssetManager.AssetStorage.PERMANENT);
        UI.UIManager.LoadPrefab("UI/ItemCards/EvoPearlCard", instantiate: false, storage: AssetManager.AssetStorage.PERMANENT);
        UI.UIManager.LoadPrefab("UI/ItemCards/KeyCard", instantiate: false, storage: AssetManager.AssetStorage.PERMANENT);
        UI.UIManager.LoadPrefab("UI/ItemCards/GachaCard", instantiate: false, storage: AssetManager.AssetStorage.PERMANENT);
        UI.UIManager.LoadPrefab("UI/ItemCards/CurrencyCard", instantiate: false, storage: AssetManager.AssetStorage.PERMANENT);
        UI.UIManager.LoadPrefab("UI/ItemCards/PotionCard", instantiate: false, storage: AssetManager.AssetStorage.PERMANENT);
        UI.UIManager.LoadPrefab("UI/Hud/AbilityCardButton", instantiate: false, storage: AssetManager.AssetStorage.PERMANENT);
        UI.UIManager.LoadPrefab("UI/2.0_Campaign/TreasureSummaryWidget", instantiate: false, storage: AssetManager.AssetStorage.PERMANENT);

        if (!OfflineMode) {
            yield return StartCoroutine(ClientManager.Instance.AreAllSubsystemsReady());
        }

        bool foundProfiles = true;
        RenderProfileManager.Instance.GetServerProfile(() => {
            foundProfiles = true;
        });

        while (!foundProfiles && !ClientManager.Instance.IsClientReady) {
            yield return null;
        }

        AudioManager.Instance.SetVolume(AudioManager.AudioType.MUSIC, SettingsManager.Instance.Settings.Options.musicVol);
        AudioManager.Instance.SetVolume(AudioManager.AudioType.AMBIENCE, SettingsManager.Instance.Settings.Options.ambienceVol);
        AudioManager.Instance.SetVolume(AudioManager.AudioType.SFX, SettingsManager.Instance.Settings.Options.sfxVol);
        AudioManager.Instance.SetVolume(AudioManager.AudioType.UI, SettingsManager.Instance.Settings.Options.sfxVol);

        bool readyToGo = false;

        GameObject _wbd = GameObject.Find("WelcomeBackDitty");
        float totalWait = 0;
        while (_wbd && totalWait < 10 && !LoadQuickStart) {
            yield return null;
            totalWait += Time.deltaTime;
        }
        if (_wbd != null) {
            Destroy(_wbd);
        }

        if (LoadPrototypeOnStart) {
            mainGame = true;
            if (FTEEnabled) {
                if ((object)SettingsManager.Instance.Settings.FTE == (object)null) {
                    WindowsManager.Instance.CloseAllWindows(UILayer.SCREEN);
                    if (hasIntroMoviePlayed) {
                        readyToGo = true;
                    } else {
                        AnalyticsManager.Instance.ReportFunnelEvent("fte", "intro_movie_start");
                        string _intro = string.Empty;
                        _intro = "oz.mp4";
                        MoviePlayer.Instance.PlayMovie(_intro, (bool skipped) => {
                            AnalyticsManager.Instance.ReportFunnelEvent("fte", "intro_movie_end", skipped);
                            readyToGo = true;
                            hasIntroMoviePlayed = true;
                            AnalyticsManager.Instance.ReportFunnelEvent("fte", "nx_ftue_start");
                        }, true);
                    }
                } else {
                    readyToGo = true;
                }
            } else {
                ClientManager.Instance.PVPService.SendMatchReconnect(delegate (MatchReconnectMessage matchReplay) {
                    if (matchReplay != null && matchReplay.EquippedAbilities.Count > 0) {
                        BattleMode.ModeData _data = BattleMode.CreateModeDataFromServerReplay(matchReplay);
                        BattleMode.QuickLaunch(_data);
                    } else {
                        MainMode.Config _config = new MainMode.Config();
                        _config.LoggingIn = true;
                        GameModeManager.Instance.SetMode(GameModeManager.GameModeType.MainMode, _config);
                    }
                    readyToGo = true;
                });
            }
            
            while (!readyToGo) {
                yield return null;
            }

            if (FTEEnabled) {
                BELNEZA.FTE.FtueManager.Instance.LoadNextFTEBattle();
            }
            yield break;
        }
        yield return null;
    }

    void OnClientDataDownloaded() {
        if (ClientManager.Instance != null && ClientManager.Instance.User != null) {
            Crashlytics.SetUserIdentifier(ClientManager.Instance.User.Id);
        }
        if (AnalyticsManager.Instance != null) {
            AnalyticsManager.Instance.SetupUserId();
        }

        string token = "ADJUST_EVENT_CLIENT_DATA";
        com.adjust.sdk.AdjustEvent _event = new com.adjust.sdk.AdjustEvent(token);
        if (ClientManager.Instance != null && ClientManager.Instance.User != null) {
            _event.addCallbackParameter("belneza_user_id", ClientManager.Instance.User.Id);
        }
        com.adjust.sdk.Adjust.trackEvent(_event);
        StartCoroutine(CheckSubsystems());
    }

    static void HandleLog(string message, string stackTraceString, LogType type) {
        try {
            if (type == LogType.Exception) {
                String[] parts = getMessageParts(message);
#if !UNITY_EDITOR
                Crashlytics.RecordCustomException(parts[0], parts[1], stackTraceString);
#endif
            }
        } catch (Exception) {
        }
    }

    static String[] getMessageParts(String message) {
        char[] delimiter = new char[] { ':' };
        String[] parts = message.Split(delimiter, 2); // printing parients throw error by '.'

        for (int i = 0; i < parts.Length; i++) {
            parts[i] = parts[i].Trim();
        }

        if (parts.Length == 2) {
            return parts;
        }
        return new String[2] { "Exception", message };

    }
}
