/*
 * Shows the event campaign screen. OnLoad starts loading the main menu scene and, at the same
 * time, asks CampaignManager for the event campaigns, then waits until both have called back. A
 * successful response fills the config's campaign list and positions, and the config is handed to
 * the screen window's controller. If the list is still null, an error alert is shown instead, and
 * its only button returns to the hub mode.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;

using BELNEZA.Keystone.UI;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using BELNEZA.Client.Service;
using static BELNEZA.AssetManager;
using BELNEZA;

public class EventCampaignMode : GameMode
{
    public class Config : BaseModeConfig
    {
        public bool OpenHeroSelect = false;
        /// <summary>
        /// Filled from the server response in OnLoad; if it is null at that point, the error alert
        /// is shown instead of the screen.
        /// </summary>
        public List<Campaign> AvailableCampaignList;
        public RainbowRoadScores Positions;
        public CampaignData CompletedCampaign;
    }

    private Config _config;

    // ================================================================================================================
    // PUBLICS --------------------------------------------------------------------------------------------------------
    
    public override IEnumerator OnLoad()
    {
        _config = Data as Config;

        UI.GlobalTopBarController.CloseTopBar();

        bool loading = true;
        AssetManager.Instance.LoadScene("MainMenu_Bundle/MainMenu", delegate() { loading = false; });

        bool gettingNodes = true;
        // The request is issued without waiting for the scene load, so both run together.
        CampaignManager.Instance.GetEventCampaigns((ResponseError err, GetRainbowRoadCampaignsResponse response) =>
        {
            gettingNodes = false;

            // On error the config is left as it was, so with the default null list the alert below
            // is shown.
            if (err != null)
            {
            }
            else
            {
                _config.AvailableCampaignList = response.Campaigns;
                _config.Positions = response.Positions;
                
            }
        });

        // Polls each frame until both the scene load and the campaign request have called back.
        while (loading || gettingNodes)
        {
            yield return null;
        }

        if (_config.AvailableCampaignList != null)
        {
            // The window is opened on the screen layer, and its controller receives the whole
            // config, including the fetched positions.
            GameObject hudScreen = WindowsManager.Instance.OpenWindow("UI/23.0_RainbowRoad/23.0_RainbowMain", UILayer.SCREEN);
            UI.RainbowRoadMainController hudController = hudScreen.GetComponent<UI.RainbowRoadMainController>();
            hudController.Init(_config);
        }
        else
        {
            // The alert has no close button; its single Continue button runs ReturnToHub.
            Alert.Config alertConfig = new Alert.Config()
            {
                Title = "Error",
                Message = "Unable to get Rainbow Road Progress",
                UILayer = UILayer.POPUP,
                ShowClose = false,
                ButtonInfo = new List<string> { "Continue" },
                WindowActions = new List<Action> { ReturnToHub }

            };
            Alert.Show(alertConfig);
        }
        
        
    }

    public override IEnumerator OnUnload()
    {
        WindowsManager.Instance.CloseAllWindows(UILayer.POPUP);
        WindowsManager.Instance.CloseAllWindows(UILayer.SCREEN);

        yield return null;
    }

    public override void OnReady()
    {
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
        bool fading = true;
        WindowsManager.Instance.FadeOutToLoadingView(() => { fading = false; }, null, true);
        while (fading)
        {
            yield return null;
        }	
	}

    private void ReturnToHub()
    {
        // A default MainMode config is enough to switch back.
        MainMode.Config hubConfig = new MainMode.Config();
        GameModeManager.Instance.SetMode(GameModeManager.GameModeType.MainMode, hubConfig);
    }
}
