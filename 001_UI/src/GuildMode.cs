/*
 * Guild screen mode: it loads the main menu scene and then sets up the guild UI through a
 * GuildMainController on the same object. Each asynchronous callback clears a flag that the
 * coroutine polls once per frame, so the steps run strictly in order. The fades wrap the window
 * manager's loading view, and unloading closes the popup and screen windows.
 */
using System.Collections;
using System.Collections.Generic;
using BELNEZA;
using BELNEZA.Client;
using BELNEZA.Keystone.UI;
using UnityEngine;

public class GuildMode : GameMode
{
    public Config         _config;

    public override IEnumerator OnLoad()
    {
        // The "as" cast leaves _config null when the data is not a GuildMode.Config.
        _config = Data as Config;

        var  loading = true;
        AssetManager.Instance.LoadScene("MainMenu_Bundle/MainMenu", () =>
        {
            loading = false;
        });
        while (loading)
        {
            yield return null;
        }

        UI.GlobalTopBarController.CloseTopBar();

        var guildsController = this.GetComponent<UI.GuildMainController>();
        if (guildsController == null)
        {
            // With no controller the load ends after the scene load and no guild UI is set up.
            yield break;
        }

        loading = true;
        ClientManager.Instance.UserService.GetUserStat((err) =>
        {
            // Prefabs are preloaded even when the stat request fails, since the error is not
            // checked.
            guildsController.PreloadGuildsPrefabs();
            loading = false;
        });
        while (loading)
        {
            yield return null;
        }

        loading = true;
        // Init runs only after the stat request has answered.
        guildsController.Init(() =>
        {
            loading = false;
        });
        while (loading)
        {
            yield return null;
        }
    }

    public override IEnumerator FadeIn()
    {
        bool fading  = true;
        WindowsManager.Instance.FadeInFromLoadingView(() =>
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
        WindowsManager.Instance.FadeOutToLoadingView(() =>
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
        // Close all popup and screen windows
        WindowsManager.Instance.CloseAllWindows(UILayer.POPUP);
        // Popups are closed before screens.
        WindowsManager.Instance.CloseAllWindows(UILayer.SCREEN);

        yield return null;
    }

    public void OnDestroy()
    {

    }

    public override void OnReady()
    {

    }

    public class Config : BaseModeConfig
    {
    }
}
