/*
 * Opens the character management screen as a game mode. OnLoad loads its scene and waits, then
 * closes the top bar and adds a CharacterManagementModeController. It loads a fixed HUD prefab
 * onto the screen layer and waits for the controller's Init callback. The HUD object is kept so
 * OnUnload can destroy it before closing popup and screen windows. Tutorials are looked up twice,
 * the second time with the lookup's extra flag set, and a load event is broadcast afterwards. Both
 * fades honour UseFader.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;

using BELNEZA.Keystone.UI;
using static BELNEZA.AssetManager;
using BELNEZA;
using BELNEZA.Client.Model;
using BELNEZA.FTE;
using BELNEZA.Events;

public class CharacterManagementMode : GameMode
{
	// ================================================================================================================
	// CLASSES --------------------------------------------------------------------------------------------------------

	public class Config : BaseModeConfig
    {
        /// <summary>
        /// When false, both fades wait a single frame and skip the loading-view transition.
        /// </summary>
        public bool UseFader                        = true;
        /// <summary>
        /// Prefix used by both tutorial lookups in OnLoad.
        /// </summary>
        public string FTE_ID                        = "fte_charman";
        /// <summary>
        /// Defaults to the Evolve tab; the whole config is passed to the mode controller's Init.
        /// </summary>
        public UI.CharacterManagementController.Tabs TabToOpen  = UI.CharacterManagementController.Tabs.Evolve;
    }

    // ================================================================================================================
    // PRIVATES --------------------------------------------------------------------------------------------------------

    // ================================================================================================================
    // MEMBERS --------------------------------------------------------------------------------------------------------

    public Config           _config                      = null;

    // ================================================================================================================
    // GETS/SETS ------------------------------------------------------------------------------------------------------

    CharacterManagementModeController _modeController = null;

    /// <summary>
    /// Kept so OnUnload can destroy exactly this HUD instance.
    /// </summary>
    GameObject _hudScreen = null;

    // ================================================================================================================
    // INNER CLASSES --------------------------------------------------------------------------------------------------

    // ================================================================================================================
    // MONOBEHAVIOUR --------------------------------------------------------------------------------------------------

    // ================================================================================================================
    // INTERFACE ------------------------------------------------------------------------------------------------------
    
    public override IEnumerator OnLoad()
    {
        // Any config type other than Config leaves _config null.
        _config = Data as Config;

        bool loading = true;
        AssetManager.Instance.LoadScene("Character_Screen_merged_Bundle/Character_Screen_merged", delegate() { loading = false; });
        while( loading )
        {
            yield return null;
        }

        // The flag is reused for the controller's initialisation wait.
        loading = true;

        UI.GlobalTopBarController.CloseTopBar();

        _modeController = gameObject.AddComponent<CharacterManagementModeController>();

        // The HUD prefab path is fixed here rather than taken from the config.
        _hudScreen = UI.UIManager.LoadPrefab("UI/8.0_Character/8.2_CharacterManagementMain", true, true, AssetStorage.TEMPORARY);
        WindowsManager.Instance.AddToCanvas(_hudScreen, UILayer.SCREEN);
        UI.CharacterManagementController hudController = _hudScreen.GetComponent<UI.CharacterManagementController>();

        // Init receives both the HUD controller and the config; loading continues only once its
        // callback fires.
        _modeController.Init(hudController, _config, delegate () { loading = false; });
        while (loading)
        {
            yield return null;
        }

        if (Setup.FTEEnabled)
        {
            string ftueID = FtueManager.Instance.GetNextAvailableFTE(_config.FTE_ID);
            if (ftueID != null)
            {
                FtueManager.Instance.StartFTE(ftueID);
            }
            else
            {
                // When the first lookup finds nothing, it is repeated with its second argument set
                // to true, and any result is started.
                ftueID = FtueManager.Instance.GetNextAvailableFTE(_config.FTE_ID, true);
                if (ftueID != null)
                {
                    FtueManager.Instance.StartFTE(ftueID);
                }
            }
        }
        // Broadcast whether or not a tutorial started.
        GameEventsManager.Instance.BroadcastMessage("FTE_HEROES_ON_LOAD");
    }

    public override IEnumerator OnUnload()
    {
        // The HUD is destroyed first, then popup and screen windows are closed.
        UnityEngine.Object.Destroy(_hudScreen);
        WindowsManager.Instance.CloseAllWindows(UILayer.POPUP);

        WindowsManager.Instance.CloseAllWindows(UILayer.SCREEN);

        yield return null;
    }

    public override IEnumerator FadeIn()
    {
        if( _config == null )
        {
            // Falls back to Data if OnLoad has not set _config yet.
            _config = Data as Config;
        }

        if( !_config.UseFader )
        {
            yield return null;
            yield break;
        }

        bool fading = true;
        WindowsManager.Instance.FadeInFromLoadingView(() => { fading = false; });
        while( fading )
        {
            yield return null;
        }
    }

    public override IEnumerator FadeOut()
    {
        if( _config == null )
        {
            _config = Data as Config;
        }

        if( !_config.UseFader )
        {
            yield return null;
            yield break;
        }

        bool fading = true;
        WindowsManager.Instance.FadeOutToLoadingView(() => { fading = false; }, null, true);
        while (fading)
        {
            yield return null;
        }
    }

    public override void OnReady()
    {
    }
}
