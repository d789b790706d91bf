/*
 * Shows a chat screen as a game mode. After loading the main menu scene and closing the top bar,
 * OnLoad looks for its chat controller on this same GameObject and stops early if there is none.
 * It then requests the user's stats and preloads the controller's prefabs when that request calls
 * back. Finally it waits for the controller's Init callback. Each step is awaited with the same
 * flag, polled once per frame.
 */
using UnityEngine;

using System.Collections;
using static BELNEZA.AssetManager;
using BELNEZA;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Keystone.UI;

public class FizzChatMode : GameMode
{
	// ================================================================================================================
	// INNER CLASSES --------------------------------------------------------------------------------------------------

    public class Config : BaseModeConfig
    {
    }

    // ================================================================================================================
    // MEMBERS --------------------------------------------------------------------------------------------------------

    public Config               _config                 = null;

    // ================================================================================================================
    // INTERFACE ------------------------------------------------------------------------------------------------------

    public override IEnumerator OnLoad()
    {
        _config = Data as Config;

        bool loading = true;
        AssetManager.Instance.LoadScene("MainMenu_Bundle/MainMenu", delegate() { loading = false; });
        while( loading )
        {
            yield return null;
        }

        UI.GlobalTopBarController.CloseTopBar();

        // GetComponent looks only on this GameObject, so the controller has to be attached to it
        // already; without it, the load ends right after the scene.
        UI.FizzMainController fizzController = GetComponent<UI.FizzMainController>();
        if (fizzController == null)
        {
            yield break;
        }

        loading = true;
        ClientManager.Instance.UserService.GetUserStat(delegate(ResponseError err)
        {
            // The prefabs are preloaded in the callback whether or not err is set.
            fizzController.PreloadFizzPrefabs();
            loading = false;
        } );
        while (loading)
        {
            yield return null;
        }

        // The flag is reset so the wait below covers Init only.
        loading = true;
        fizzController.Init(delegate () { loading = false; } );

        while (loading)
        {
            yield return null;
        }
    }

    public override IEnumerator FadeIn()
    {
        bool fading = true;
        WindowsManager.Instance.FadeInFromLoadingView(() => { fading = false; });
        while( fading )
        {
            yield return null;
        }        
    }

    public override IEnumerator FadeOut()
    {
        // Yields each frame until the fade to the loading view reports completion.
        bool fading = true;
        WindowsManager.Instance.FadeOutToLoadingView(() => { fading = false; }, null, true);
        while (fading)
        {
            yield return null;
        }	
	}

    public override IEnumerator OnUnload()
    {
        WindowsManager.Instance.CloseAllWindows(UILayer.POPUP);
        WindowsManager.Instance.CloseAllWindows( UILayer.SCREEN );

        yield return null;
    }

    public void OnDestroy()
    {
    }

    public override void OnReady()
    {
    }
}
