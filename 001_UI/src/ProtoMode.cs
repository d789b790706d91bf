/*
 * Lightweight mode that only loads the main menu scene, with an optional fade controlled by its
 * Config. Because the manager calls FadeOut before OnLoad, both fade methods resolve _config from
 * Data themselves. With UseFader false a fade just waits one frame. On unload it closes the hub
 * window if one is set.
 */
using System.Collections;
using System.Collections.Generic;
using BELNEZA;
using BELNEZA.Client;
using BELNEZA.Keystone.UI;
using UnityEngine;

public class ProtoMode : GameMode
{
    public Config   _config;
    private GameObject             hub;

    public override IEnumerator OnLoad()
    {
        _config = Data as Config;

        var loading = true;
        AssetManager.Instance.LoadScene("MainMenu_Bundle/MainMenu", () =>
        {
            loading = false;
        });
        while (loading)
        {
            yield return null;
        }
    }

    public override IEnumerator OnUnload()
    {
        // Unity's bool conversion is false for a missing or destroyed object, so Close runs only
        // on a live hub.
        if (hub)
        {
            hub.GetComponent<WindowController>().Close();
        }

        yield return null;
    }

    public override IEnumerator FadeIn()
    {
        // FadeOut runs before OnLoad has set _config, so it is read from Data here as well.
        if (_config == null)
        {
            _config = Data as Config;
        }

        // Data must be a ProtoMode.Config, which does not derive from BaseModeConfig; otherwise
        // _config is null at this point.
        if (!_config.UseFader)
        {
            // Waits one frame so a skipped fade still yields once before ending.
            yield return null;
            yield break;
        }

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
        if (_config == null)
        {
            _config = Data as Config;
        }

        if (!_config.UseFader)
        {
            yield return null;
            yield break;
        }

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

    public override void OnReady()
    {

    }

    public class Config
    {
        public string              WindowToLoad = string.Empty;
        /// <summary>
        /// Defaults to true, so the loading-view fade runs unless a caller turns it off.
        /// </summary>
        public bool                UseFader     = true;
    }
}
