/*
 * Opens the book screen as a game mode. OnLoad loads the book scene and its audio bank, preloads
 * abilities, and stores the character's current abilities and companions. It then adds a
 * BookModeController and initialises it with the HUD prefab named in the config. Both the scene
 * load and the controller initialisation are awaited through a flag that their callbacks clear.
 * Afterwards it may start the next available tutorial for the configured FTE ID and broadcasts a
 * load event.
 */
using UnityEngine;

using System.Collections;
using System.Collections.Generic;

using BELNEZA.Keystone.UI;
using static BELNEZA.AssetManager;
using BELNEZA;
using BELNEZA.FTE;
using BELNEZA.Events;

public class BookMode : GameMode
{
	// ================================================================================================================
	// CLASSES --------------------------------------------------------------------------------------------------------

    public class Config : BaseModeConfig
    {
        /// <summary>
        /// Resource path loaded as the mode's HUD; it has no default, so the caller must supply it.
        /// </summary>
        public string HudPrefab;
        /// <summary>
        /// When false, both fades just wait one frame, skipping the loading-view transition and the
        /// panel sound.
        /// </summary>
        public bool UseFader                        = true;
        public string CamClip                       = "s_frontend_oz_book";
        /// <summary>
        /// Prefix handed to the tutorial lookup after loading.
        /// </summary>
        public string FTE_ID                        = "fte_bookmode";
    }

    // ================================================================================================================
    // PRIVATES --------------------------------------------------------------------------------------------------------

    // ================================================================================================================
    // MEMBERS --------------------------------------------------------------------------------------------------------

    public Config _config                       = null;

    // ================================================================================================================
    // GETS/SETS ------------------------------------------------------------------------------------------------------

    BookModeController _bookController;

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
        AssetManager.Instance.LoadScene("Oz_Book_merged_Bundle/Oz_Book_merged", () => { loading = false; });
        while( loading )
        {
            yield return null;
        }

        AudioManager.Instance.LoadAudioBank("Spellbook");

        UI.AbilityBase.Preload();

        // The current ability and companion selections are stored before the book controller is
        // created.
        CharacterManager.Instance.StoreCurrentSelectedAbilities();
        CharacterManager.Instance.StoreCurrentSelectedCompanions();


        // The flag is reused for the controller's own initialisation wait.
        loading = true;

        UI.GlobalTopBarController.CloseTopBar();

        _bookController = gameObject.AddComponent<BookModeController>();

        // The HUD prefab is instantiated into temporary asset storage and placed on the screen
        // layer. Its BookHudBaseController is then given to the book controller.
        GameObject hudScreen = UI.UIManager.LoadPrefab(_config.HudPrefab, true, true, AssetStorage.TEMPORARY);
        WindowsManager.Instance.AddToCanvas(hudScreen, UILayer.SCREEN);
        UI.BookHudBaseController hudController = hudScreen.GetComponent<UI.BookHudBaseController>();

        _bookController.Init( hudController, _config, delegate() { loading = false; } );
        while( loading )
        {
            yield return null;
        }

        // Only a non-null ID starts a tutorial; the load event below is broadcast either way.
        if( Setup.FTEEnabled )
        {
            string ftueID = FtueManager.Instance.GetNextAvailableFTE( _config.FTE_ID );
            if( ftueID != null )
            {
                FtueManager.Instance.StartFTE( ftueID );
            }
        }
        GameEventsManager.Instance.BroadcastMessage("FTE_BOOKMODE_ON_LOAD");
    }

    public override IEnumerator OnUnload()
    {
        // Only screen-layer windows are closed here; popups are left as they are.
        WindowsManager.Instance.CloseAllWindows(UILayer.SCREEN);

        AudioManager.Instance.UnloadAudioBank("Spellbook");

        yield return null;
    }

    public override IEnumerator FadeIn()
    {
        // Falls back to Data if OnLoad has not set _config yet.
        if( _config == null )
        {
            _config = Data as Config;
        }

        if( !_config.UseFader )
        {
            yield return null;
            yield break;
        }

        // The panel sound plays as the fade from the loading view begins, and the coroutine then
        // waits for the fade callback.
        AudioManager.Instance.PlayFromAudioBank("spellbook_panel_magical");

        bool fading = true;
        WindowsManager.Instance.FadeInFromLoadingView( () => { fading = false; } );
        while( fading )
        {
            yield return null;
        }
    }

    public override IEnumerator FadeOut()
    {
        // Same fallback to Data as in FadeIn.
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
