/*
 * PvP screen mode. It loads the PvP scene and a chest camera prefab, waits for the server's PvP
 * info, and can switch the selected character to one stored in PlayerPrefs. It can also start the
 * PvP first-time experience, and it opens the main PvP window with the mode's Config. The
 * previously selected character is saved during load and restored on unload, so PvP choices do not
 * change the selection outside this mode. The chest camera and open windows are removed on unload
 * as well.
 */
using System.Collections;
using UnityEngine;

public class PVPMode : GameMode
{
    /// <summary>
    /// PlayerPrefs key holding a character ID; when present, OnLoad selects that character.
    /// </summary>
    public const string KEY_PLAYER_PREFS_PVP_SELECTED_CHARACTER = "PVP_SELECTED_CHARACTER_PREFS_KEY";

    public enum PVPScreens
    {
        MAIN,
        SELECT_CHAR
    }

    public class PVPInfo
    {
        public BELNEZA.Client.Service.PlayerInfo OldOpponentInfo;
        public int OldUserTrophiesCount;
        public int OldUserEssenceCount;
    }

    /// <summary>
    /// Passed as the mode data. ScreenToOpen, StarsReceived and TrophiesReceived go to
    /// PVPMainController.Init, and FTE_ID selects the first-time storyline.
    /// </summary>
    public class Config : BaseModeConfig
    {
        public PVPScreens ScreenToOpen;
        public int        StarsReceived;
        public int        TrophiesReceived;
        public string     FTE_ID = "fte_pvp";
    }

    private Config      _config;
    private GameObject  _pvpChestCam;
    /// <summary>
    /// Character ID selected before this mode changed it; OnUnload selects it again.
    /// </summary>
    private string      _prevSelectedChar;

    public override IEnumerator OnLoad()
    {
        _config = Data as Config;

        var  loading = true;
        BELNEZA.AssetManager.Instance.LoadScene("PvP_Page_merged_Bundle/PvP_Page_merged", () =>
        {
            loading = false;
        });
        while (loading)
        {
            yield return null;
        }

        loading        = true;
        // Stored so OnUnload can destroy it.
        _pvpChestCam   = UI.UIManager.LoadPrefab("UI/17.0_DailyPvp/PVPChestCam", true, true, BELNEZA.AssetManager.AssetStorage.TEMPORARY);
        UI.GlobalTopBarController.CloseTopBar();

        BELNEZA.Client.ClientManager.Instance.UserService.GetPvpInfo((err) =>
        {
            if (err != null)
            {
                // On error, loading is still cleared so the wait loop below ends and the switch
                // does not stay on the loading view.
                loading = false;
                return;
            }

            loading = false;
        });
        while (loading)
        {
            yield return null;
        }

        // Read before the PlayerPrefs override below, so the restore on unload goes back to the
        // pre-PvP choice.
        _prevSelectedChar = CharacterManager.Instance.SelectedCharacter.ID;

        // Just in case the user was inside the first FTE where the character selection is mandatory
        if (UnityEngine.PlayerPrefs.HasKey(KEY_PLAYER_PREFS_PVP_SELECTED_CHARACTER))
        {
            CharacterManager.Instance.SelectCharacterById(UnityEngine.PlayerPrefs.GetString(KEY_PLAYER_PREFS_PVP_SELECTED_CHARACTER));
        }

        if (Setup.FTEEnabled)
        {
            // Start the pvp FTE
            var nextAvailableStoryline = BELNEZA.FTE.FtueManager.Instance.GetNextAvailableFTE(_config.FTE_ID);
            if (nextAvailableStoryline != null)
            {
                BELNEZA.FTE.FtueManager.Instance.StartFTE(nextAvailableStoryline);
            }

            // The reward-chest event is broadcast only when at least one "pvp_chest" is held.
            if (InventoryManager.Instance.GetAnyQuantity("pvp_chest") > 0)
            {
                BELNEZA.Events.GameEventsManager.Instance.BroadcastMessage("FTE_HAS_REWARDCHEST");
            }
        }

        // Load screen
        GameObject go = BELNEZA.Keystone.UI.WindowsManager.Instance.OpenWindow("UI/17.0_DailyPvp/17.1_PVPMain", BELNEZA.Keystone.UI.UILayer.SCREEN);
        // The main window is opened synchronously after the FTE setup, and the load ends once its
        // controller is initialised.
        var pvpController = go.GetComponent<UI.PVPMainController>();
        pvpController.Init(_config);
        pvpController.RefreshChests();
    }

    public override IEnumerator FadeIn()
    {
        bool fading   = true;
        BELNEZA.Keystone.UI.WindowsManager.Instance.FadeInFromLoadingView(() =>
        {
            fading = false;
        });

        while (fading)
        {
            yield return null;
        }
    }

    public override IEnumerator FadeOut()
    {
        bool fading         = true;
        BELNEZA.Keystone.UI.WindowsManager.Instance.FadeOutToLoadingView(() =>
        {
            fading = false;
        }, null, true);

        while (fading)
        {
            yield return null;
        }
    }

    public override IEnumerator OnUnload()
    {
        // Done first so the previous character is selected again even if closing windows fails.
        CharacterManager.Instance.SelectCharacterById(_prevSelectedChar);

        // Destroys the chest camera only if the prefab loaded.
        if (_pvpChestCam != null)
            Destroy(_pvpChestCam);

        // Close all popup and screen windows
        BELNEZA.Keystone.UI.WindowsManager.Instance.CloseAllWindows(BELNEZA.Keystone.UI.UILayer.POPUP);
        BELNEZA.Keystone.UI.WindowsManager.Instance.CloseAllWindows(BELNEZA.Keystone.UI.UILayer.SCREEN);

        yield return null;
    }

    public void OnDestroy()
    {

    }

    public override void OnReady()
    {

    }
}
