/*
 * Title screen mode: it opens the title window on load and closes it on unload. Refresh updates
 * the open window, or reloads the whole mode when the window is gone. OnReady sets the device to
 * stay awake after the manager has restored the system sleep setting, so the title screen keeps
 * the display on.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TitleScreenMode : GameMode
{
    private GameObject titleScreen;

    public override IEnumerator OnLoad()
    {
        UI.GlobalTopBarController.CloseTopBar();

        titleScreen = BELNEZA.Keystone.UI.WindowsManager.Instance.OpenWindow("UI/16.0_FTUE/16.1_TitleScreen", BELNEZA.Keystone.UI.UILayer.SCREEN);
        yield return null;
    }

    public void Refresh()
    {
        if (titleScreen != null)
        {
            // The Unity null check also treats a destroyed window as missing, which sends control
            // to the reload branch.
            titleScreen.GetComponent<UI.TitleScreenController>().Refresh();
        }
        else
        {
            // forceLoad bypasses the same-mode check in both SetMode and SwitchMode, so the title
            // mode is rebuilt while it is already active.
            GameModeManager.Instance.SetMode(GameModeManager.GameModeType.TitleScreenMode, null, null, true);
            BELNEZA.Keystone.UI.WindowsManager.Instance.ForceToggleLayers(true);
        }
    }

    public override IEnumerator OnUnload()
    {
        if (titleScreen != null)
        {
            titleScreen.GetComponent<BELNEZA.Keystone.UI.WindowController>().Close();
        }

        // Waits one second after closing before the manager destroys the mode object.
        yield return new WaitForSeconds(1.0f);
        yield return null;
    }

    public override IEnumerator FadeIn()
    {
        bool fading = true;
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
        bool fading = true;
        BELNEZA.Keystone.UI.WindowsManager.Instance.FadeOutToLoadingView(() =>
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
        // Runs after the manager resets the sleep timeout to the system setting, so this value
        // stays in effect.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }
}
