/*
 * Runs the game's top-level screens as swappable modes, each a prefab under Resources "GameMode/"
 * carrying a GameMode component, held by one persistent manager. SetMode fades the UI to the
 * loading view and then calls StartSetMode, which loads the prefab and starts the SwitchMode
 * coroutine. SwitchMode unloads the old mode and takes the new one through FadeOut, OnLoad, FadeIn
 * and OnReady. CurrentModeType, isBusy and the static start timestamp carry state across these
 * steps, so one switch runs at a time unless a forced load cancels the running one.
 */
using System.Collections;
using UnityEngine;

public class GameModeManager : MonoBehaviour
{
    public enum GameModeType
    {
        TitleScreenMode,
        MainMode,
        BattleMode,
        CampaignMode,
        EventCampaignMode,
        BookMode,
        CharacterManagementMode,
        GuildMode,
        PVPMode,
        ProtoMode,
        Undefined,
        AutomationMode,
        FizzChatMode
    }

    private static GameModeManager _instance;
    public  GameModeType           CurrentModeType { get; private set; }
    public  object                 CurrentModeData { get; private set; }
    private GameObject             currentGameMode;
    /// <summary>
    /// Set by StartSetMode and cleared at the end of SwitchMode; while it is set, a request without
    /// forceLoad is dropped.
    /// </summary>
    private bool                   isBusy;

    /// <summary>
    /// Set when SetMode starts, so the reported load time also covers the fade to the loading view.
    /// </summary>
    private static float _startTimestamp;

    public GameObject GameModeObject
    {
        get { return currentGameMode; }
    }

    public static GameModeManager Instance
    {
        get
        {
            // Falls back to a scene search if the getter is used before Awake has run; Awake then
            // assigns this object.
            if (_instance == null)
            {
                _instance = FindObjectOfType<GameModeManager>();
            }

            return _instance;
        }
    }

    void Awake()
    {
        DontDestroyOnLoad(gameObject);
        CurrentModeType = GameModeType.Undefined;
        _instance       = this;
    }

    private IEnumerator SwitchMode(GameObject g, object data = null, bool forceLoad = false)
    {
        // Keeps the device awake during the whole switch; it is reset to the system setting just
        // before OnReady.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        if (currentGameMode != null)
        {
            var currentGameModeObject = currentGameMode.GetComponent<GameMode>();
            if (currentGameModeObject != null)
            {
                // Both names come from GameObjects, and the instance is renamed to its prefab's
                // name below, so a match means the same mode prefab is already loaded.
                if (!forceLoad &&
                    g.GetComponent<GameMode>()
                     .name.Equals(currentGameModeObject.name))
                {
                    yield break;
                }

                yield return StartCoroutine(currentGameModeObject.FadeOut());
                yield return StartCoroutine(currentGameModeObject.OnUnload());

                Destroy(currentGameMode);
            }
        }

        currentGameMode      = Instantiate(g);
        // Drops Unity's "(Clone)" suffix so the same-mode name check above can match.
        currentGameMode.name = g.name;
        DontDestroyOnLoad(currentGameMode);

        var gm = currentGameMode.GetComponent<GameMode>();
        gm.Data = data;
        // The new mode's FadeOut runs before its OnLoad, so a mode must not rely on state that
        // OnLoad sets up.
        yield return StartCoroutine(gm.FadeOut());

        if (FXManager.Instance != null)
        {
            FXManager.Instance.ClearCachedEvents();
        }

        // Runs after the old mode is destroyed, so its assets can be released before the new mode
        // loads.
        yield return Resources.UnloadUnusedAssets();

        // Load game mode
        yield return StartCoroutine(gm.OnLoad());

        RenderManager.SetupAnyCameraFromServerProfile(true);
        RenderManager.SetupSceneFromServerProfile();

        yield return StartCoroutine(gm.FadeIn());

        // Send telemetry package
        float loadtime = Time.fixedTime - _startTimestamp;

        #region Telemetry

        var stat = new BELNEZA.Client.RedshiftAnalytics();
        stat.eventType = "modeswitch";
        stat.str_1     = gm.ToString();
        // The cast truncates, so 3.7 seconds is sent as 3.
        stat.num_1     = (int) loadtime;
        BELNEZA.Telemetry.TelemetryManager.Instance.Send(stat);

        #endregion

        // Restore the system sleep timeout
        Screen.sleepTimeout = SleepTimeout.SystemSetting;

        // Called after the sleep timeout is restored, so a mode can set its own value here.
        gm.OnReady();
        isBusy = false;
    }

    public void SetMode(GameModeType gt, object data = null, System.Action onFadedOut = null, bool forceLoad = false)
    {
        // CurrentModeType only changes once StartSetMode finds the prefab, so two quick calls for
        // the same type both pass this check.
        if (!forceLoad &&
            CurrentModeType == gt)
        {
            return;
        }

        _startTimestamp = Time.fixedTime;

        BELNEZA.Keystone.UI.WindowsManager.Instance.FadeOutToLoadingView(() =>
        {
            if (onFadedOut != null)
            {
                onFadedOut();
            }

            StartSetMode(gt, data, forceLoad);
        }, null, true);
    }

    private void StartSetMode(GameModeType gt, object data = null, bool forceLoad = false)
    {
        if (isBusy)
        {
            if (!forceLoad)
            {
                return;
            }
            else
            {
                // Cancels the switch in progress so the forced load can replace it.
                StopAllCoroutines();
            }
        }

        isBusy = true;

        string n = gt.ToString();

        // For GuildMode the path is "GameMode/GuildMode". If nothing is found, the current mode
        // type and data stay unchanged.
        var g = Resources.Load("GameMode/" + n, typeof(GameObject)) as GameObject;
        if (g != null)
        {
            CurrentModeType = gt;
            CurrentModeData = data;
            StartCoroutine(SwitchMode(g, data, forceLoad));
        }
    }
}
