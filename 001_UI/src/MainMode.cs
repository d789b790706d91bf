/*
 * Loads the hub scene and runs the main hub screen, switching between the normal hub view and the
 * gacha view. OnLoad waits for the scene, may start a tutorial, builds the tree, sets up the
 * camera and audio, shows a dialogue or queues the daily login window, sends analytics events,
 * then opens the hub and any requested window. OpenGacha, OnBackButton and OpenHUB share the
 * inGacha flag and the hub, gachaHub and topBar references, and they rely on OnLoad having created
 * the tree and top bar first. OnUnload removes the listeners, windows, camera and audio banks that
 * loading set up.
 */
#pragma warning disable 162
using System;
using System.Collections;
using System.Collections.Generic;
using com.adjust.sdk;
using DG.Tweening;
using Facebook.Unity;

using BELNEZA;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using BELNEZA.Events;
using BELNEZA.FTE;
using BELNEZA.Keystone;
using BELNEZA.Keystone.UI;
using UnityEngine;

public class MainMode : GameMode, ISuperCamListener
{
    /// <summary>
    /// Settings passed in as the mode's Data. WindowToLoad, DialogueID, OpenGacha and LoggingIn are
    /// cleared once used, so reusing the same Config object does not repeat them.
    /// </summary>
    public class Config : BaseModeConfig
    {
        public bool LoggingIn;                      // Whether this mode is entered as a result of logging in
        public bool OpenGacha = false;
        public string WindowToLoad = string.Empty;
        public bool UseFader = true;
        /// <summary>
        /// Key used to look up the next tutorial flow to start when the hub loads.
        /// </summary>
        public string FTE_ID = "fte_hub";
        public string DialogueID = string.Empty;
        public string FreeCoin = string.Empty;
        /// <summary>
        /// Applied only when the window opened at the end of OnLoad has a StoreController.
        /// </summary>
        public UI.StoreController.StoreFilter StoreFilter = UI.StoreController.StoreFilter.Essence;
    }

    private SuperCamController _superCam;
    public Config _config;

    GameObject hub;
    UI.GlobalTopBarController topBar;

    GameObject gachaHub;

    // Misc
    SimpleTreeController simpleTree;

    Animator anim;

    /// <summary>
    /// Set by OpenGacha and cleared by OnBackButton or OpenHUB. It decides whether OpenHUB plays
    /// the camera back first and whether the back button does anything.
    /// </summary>
    bool inGacha = false;

    public MainMode()
        : base()
    {
    }

    public override IEnumerator OnLoad()
    {
        anim = GetComponent<Animator>();

        // The cast uses as, so a Data of another type leaves _config null. FadeIn and FadeOut
        // repeat this cast while _config is still null.
        _config = Data as Config;

#region Register Hub Scenes
        bool loading = true;
        // An empty or missing "hub_level" constant falls back to the default hub. The winter check
        // is case-insensitive because it lowercases the name first.
        string hubToUse = BELNEZA.Client.GamedataManager.Instance.Gamedata.Constants.GetStringConstant("hub_level");
        bool winterScene = false;
        if(string.IsNullOrEmpty(hubToUse))
        {
            hubToUse = "Hubx_merged";
        }
        if(hubToUse.ToLower().Contains("hub_theme_winter"))
        {
            winterScene = true;
        }

        // Load hub scene
        string finalHubScene = hubToUse + "_Bundle/" + hubToUse;
        
        AssetManager.Instance.LoadScene(finalHubScene, () =>
        {
            loading = false;
        });

        // The load callback clears the flag, and the loop waits one frame per check until it does.
        while (loading)
            yield return null;
#endregion

        // Close all top bars
        UI.GlobalTopBarController.CloseTopBar();
        yield return null;

        // FTE Manager
        if(Setup.FTEEnabled)
        {
            // Tutorials are started only when neither a window nor the gacha was requested for
            // this entry.
            if(string.IsNullOrEmpty(_config.WindowToLoad) && !_config.OpenGacha)
            {
                string nextFTE = FtueManager.Instance.GetNextAvailableFTE(_config.FTE_ID);
                
                if(nextFTE != null)
                {
                    FtueManager.Instance.StartFTE(nextFTE);
                }
                else
                {
                    // If the first lookup finds nothing, a second lookup with the extra true
                    // argument is tried.
                    nextFTE = FtueManager.Instance.GetNextAvailableFTE(_config.FTE_ID, true);
                    if(nextFTE != null)
                    {
                        FtueManager.Instance.StartFTE(nextFTE);
                    }
                }
            }
        }

        AudioManager.Instance.LoadAudioBank("Hub");
        AudioManager.Instance.LoadAudioBank("Gacha");

        GameObject treeNode = GameObject.Find("HubTreeNode");
        if (treeNode != null)
        {
            string treeToLoad = "gameplay_bundle/HubTree.prefab";
            if (winterScene)
                treeToLoad = "gameplay_bundle/HubTree_Winter.prefab";

            // The tree prefab, normal or winter, is loaded into temporary storage. Passing false
            // to SetParent makes it take the node's local position.
            var goHandler = AssetManager.Instance.LoadAsset(treeToLoad,
                AssetManager.AssetStorage.TEMPORARY);

            GameObject tree = goHandler as GameObject;
            GameObject g = (GameObject)Instantiate(tree);

            g.transform.SetParent(treeNode.transform, false);

            // simpleTree is assigned only here, so it is set only when the scene has a
            // "HubTreeNode" object. HubIntroComplete and OpenGacha call it without checking.
            simpleTree = g.GetComponent<SimpleTreeController>();

            yield return null;
        }

        string camSequence = "s_hub_idle_default";
        if (_config.OpenGacha)
        {
            camSequence = "s_hub_gacha_idle_default";
        }
        // Starts on the gacha idle shot when the config asks to open the gacha, otherwise on the
        // hub idle shot.
        _superCam = SuperCamManager.InitializeCamera(null, camSequence, true);

        SuperCamManager.RegisterForEvents(this);

        // Pre-load window
        UI.UIManager.LoadPrefab("UI/9.0_Store/9.1.1_GachaSummon02", false, false, AssetManager.AssetStorage.TEMPORARY);
        UI.UIManager.LoadPrefab("UI/0.0_Global/HUBContainer", false, false, AssetManager.AssetStorage.TEMPORARY);

        // Dialog
        if(!string.IsNullOrEmpty(_config.DialogueID))
        {
            // A pending dialogue takes priority. The daily login path runs only without one, only
            // outside the tutorial, and only on login. It works by setting WindowToLoad, so the
            // login window opens at the end of this method.
            List<DialogueData> convoSeq = BELNEZA.Client.GamedataManager.Instance.Gamedata.Dialogue.GetDialogueSequence(_config.DialogueID);
            if(convoSeq.Count > 0)
            {
                Dialogs.DialogManager.Instance.ShowDialogs(convoSeq);
            }
            _config.DialogueID = string.Empty;
        }
        else if(!FtueManager.Instance.InTutorial && _config.LoggingIn)
        {
            _config.WindowToLoad = "UI/24.0_DailyLogin/24_DailyLogin";
            _config.LoggingIn = false;
            // Requests gifts and ignores the result.
            BELNEZA.Client.ClientManager.Instance.GiftService.GetGifts((err,gifts)=>{});
        }

        // ADjust event - Tutorial complete
        if (!FtueManager.Instance.InTutorial)
        {
            var tutCompleteToken = "YOUR_ADJUST_EVENT_TOKEN";
            AdjustEvent adjustTutCompleteEvent = new AdjustEvent(tutCompleteToken);
            Adjust.trackEvent(adjustTutCompleteEvent);
        }

        // FB LogAppEvent - Tutorial complete
        if (!FtueManager.Instance.InTutorial)
        {
            if (FB.IsInitialized)
            {
                FB.LogAppEvent("fb_mobile_tutorial_completion", null, null);
            }
        }

        //FB LogAppEvent - testFBSDK
        if (FB.IsInitialized)
        {
            FB.LogAppEvent("testFBSDK", null, null);
        }

        // Open HUB
        OpenHUB();

        if(!string.IsNullOrEmpty(_config.WindowToLoad))
        {
            // Opens on the popup layer. The store filter is applied only if the window has a
            // StoreController. WindowToLoad is then cleared so it opens once.
            GameObject store = WindowsManager.Instance.OpenWindow(_config.WindowToLoad, UILayer.POPUP);

            UI.StoreController controller = store.GetComponent<UI.StoreController>();
            if(controller != null)
            {
                controller.Init(_config.StoreFilter);
            }
            
            _config.WindowToLoad = string.Empty;
        }
    }

    public override void OnReady()
    {
    }

    public void OnSuperCamEvent(SuperCamEventArgs args)
    {
    }

    public static bool _videoPlayed = false;

    /// <summary>
    /// Returns the tree to normal mode. When the config asked for the gacha, opens it instantly,
    /// skipping the camera move, and clears the request.
    /// </summary>
    public void HubIntroComplete()
    {
        simpleTree.EnableGachaMode(false);
        if(_config.OpenGacha)
        {
            OpenGacha(true);
            _config.OpenGacha = false;
        }
    }

    /// <summary>
    /// Coming back from the gacha, the camera plays back to the hub shot and the windows open
    /// animated in its callback. Otherwise they open at once.
    /// </summary>
    public void OpenHUB()
    {
        if (inGacha)
        {
            inGacha = false;
            
            SuperCamManager.PlaySequence("s_hub_idle_default", sequence => 
            {				
				OpenHubWindows(true);                
            });
        }
        else
        {
            OpenHubWindows(false);
        }
    }

    private void OpenHubWindows(bool animate = false)
    {
        SuperCamManager.SetIdleSequence("s_hub_idle_default", false);

        // The back button is hidden in the hub. The listener is removed before being added so
        // repeated calls leave exactly one registration.
        topBar = UI.GlobalTopBarController.OpenTopBar("UI/0.0_Global/GlobalTopBar_v2");
        UI.GlobalTopBarController.EnableBackButton(false);
        if(animate)
        {
            AnimateTopBarIn();
        }
        if(topBar != null && topBar.BackButton != null)
        {
            topBar.BackButton.onClick.RemoveListener(OnBackButton);
            topBar.BackButton.onClick.AddListener(OnBackButton);
        }

        // The hub reference is replaced each time. OpenGacha closes it through
        // HubContainerController.Close.
        hub = WindowsManager.Instance.OpenWindow("UI/0.0_Global/HUBContainer", UILayer.SCREEN);
        UI.HubContainerController controller = hub.GetComponent<UI.HubContainerController>();
        controller.Init(animate);
    }    

    /// <summary>
    /// Preloads the treasure opening window, flips into gacha state, closes the hub and slides the
    /// top bar out. An invisible throbber stays shown until the gacha window is opened. The instant
    /// path does the same setup as the animated path's camera callback, just without waiting.
    /// </summary>
    public void OpenGacha(bool instant = false)
    {
        UI.UIManager.LoadPrefabAsync("UI/9.0_Store/9.3_TreasureOpening", null, false, false, AssetManager.AssetStorage.TEMPORARY);

        inGacha = true;
        simpleTree.EnableGachaMode(true);

        if(hub != null)
            hub.GetComponent<UI.HubContainerController>().Close();
        AnimateTopBarOut();

        WindowsManager.ShowThrobber("invisible_throbber", true);
        if (instant)
        {
            SuperCamManager.SetIdleSequence("s_hub_gacha_idle_default", false);
            // A normalized time of 1 jumps straight to the end of the intro animation instead of
            // playing it.
            RenderGlobals.Instance.GetComponent<Animator>().Play("RenderGlobals_Gacha_Intro", 0, 1);
            UI.GlobalTopBarController.EnableBackButton(true);
            gachaHub = WindowsManager.Instance.OpenWindow("UI/9.0_Store/9.1.1_GachaSummon02", UILayer.SCREEN);
            UI.NewGachaController controller = gachaHub.GetComponent<UI.NewGachaController>();
            controller.Init(_config);
            WindowsManager.HideThrobber("invisible_throbber", true);
        }
        else
        {
            RenderGlobals.Instance.GetComponent<Animator>().Play("RenderGlobals_Gacha_Intro");
            SuperCamManager.PlaySequence("s_hub_gacha_idle_default", sequence => {				
                SuperCamManager.SetIdleSequence("s_hub_gacha_idle_default", false);
                UI.GlobalTopBarController.EnableBackButton(true);
                gachaHub = WindowsManager.Instance.OpenWindow("UI/9.0_Store/9.1.1_GachaSummon02", UILayer.SCREEN);
                UI.NewGachaController controller = gachaHub.GetComponent<UI.NewGachaController>();
                controller.Init(_config);
                WindowsManager.HideThrobber("invisible_throbber", true);
            });
        }
    }
    
    /// <summary>
    /// Undoes OnLoad's setup: back-button listener, top bar, popups, hub window, camera
    /// registration and camera, and both audio banks.
    /// </summary>
    public override IEnumerator OnUnload()
    {
        // The bool conversion uses Unity's object check, which is false for a destroyed top bar as
        // well as null.
        if ((bool)topBar)
        {
            topBar.BackButton.onClick.RemoveListener(OnBackButton);
            UI.GlobalTopBarController.EnableBackButton(true);
        }
        UI.GlobalTopBarController.CloseTopBar();

        WindowsManager.Instance.CloseAllWindows(UILayer.POPUP);

        if (hub != null)
            GameObject.Destroy(hub);

        SuperCamManager.UnregisterForEvents(this);
        SuperCamUtility.DestroySuperCam();

        AudioManager.Instance.UnloadAudioBank("Hub");
        AudioManager.Instance.UnloadAudioBank("Gacha");

        yield return null;
    }
    
    public void AnimateTopBarOut()
    {
        // Relies on topBar having been opened by OpenHubWindows. The completion callback is empty.
        StartCoroutine(topBar.anim.PlayWithCallback("GlobalTopBarOutro", delegate
        { 
        }));
    }

    public void AnimateTopBarIn()
    {
        StartCoroutine(topBar.anim.PlayWithCallback("GlobalTopBarIntro", delegate
        {
        }));
    }

    /// <summary>
    /// Does nothing outside the gacha. Otherwise the top bar leaves, and the gacha window hides.
    /// After that the render outro plays and the camera returns to the hub. Last, the hub reopens
    /// animated, and the gacha window is closed.
    /// </summary>
    private void OnBackButton()
    {
        if(inGacha)
        {
            inGacha = false;
            AnimateTopBarOut();
            gachaHub.GetComponent<UI.NewGachaController>().Hide(delegate {
                RenderGlobals.Instance.GetComponent<Animator>().Play("RenderGlobals_Gacha_Outro");
                SuperCamManager.PlaySequence("s_hub_idle_default", sequence => {
                    SuperCamManager.SetIdleSequence("s_hub_idle_default", false);
                    hub = WindowsManager.Instance.OpenWindow("UI/0.0_Global/HUBContainer", UILayer.SCREEN);
                    UI.HubContainerController controller = hub.GetComponent<UI.HubContainerController>();
                    controller.Init(true);
                    UI.GlobalTopBarController.EnableBackButton(false);
                    AnimateTopBarIn();
                    gachaHub.GetComponent<UI.NewGachaController>().Close();
                });
            });
        }
    }

    public override IEnumerator FadeIn()
    {
        if(_config == null)
        {
            _config = Data as Config;
        }

        // Without the fader, the fade finishes after one frame.
        if(!_config.UseFader)
        {
            yield return null;
            yield break;
        }

        // Only fade-in broadcasts this event, and only when the fader is used.
        GameEventsManager.Instance.BroadcastMessage("ON_MAIN_MODE_FADE_IN");

        bool fading = true;
        // Waits frame by frame until the loading view reports the fade finished.
        WindowsManager.Instance.FadeInFromLoadingView(() =>
        {
            fading = false;
        });

        while(fading)
        {
            yield return null;
        }
    }

    public override IEnumerator FadeOut()
    {
        if(_config == null)
        {
            _config = Data as Config;
        }

        if(!_config.UseFader)
        {
            yield return null;
            yield break;
        }

        bool fading = true;
        // Mirrors FadeIn: waits frame by frame until the fade to the loading view finishes.
        WindowsManager.Instance.FadeOutToLoadingView(() =>
        {
            fading = false;
        });
        
        while(fading)
        {
            yield return null;
        }
    }
}
