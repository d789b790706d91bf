/*
 * Runs the hub window: Init plays the scene's music, sets the guild icon and runs or skips the
 * intro. When the intro is done, the game mode object is notified and the preview chat is shown.
 * Init also sets the season banner and locks FTE feature buttons above the player's level. Button
 * handlers either open popup windows or change game mode through SwitchMode, which records the
 * previous mode. Campaign, PVP and Rainbow Road use a fly sequence instead: set currentFlyMode,
 * play the outro, then play an FX anchored on the object found in Init, with this object
 * registered as listener. FXFadeToLoading then picks the destination mode from currentFlyMode.
 */
using System;
using System.Collections.Generic;
using BELNEZA;
using UnityEngine;
using BELNEZA.Keystone.UI;
using UnityEngine.SceneManagement;
using static BELNEZA.Keystone.UI.Alert;
using UnityEngine.UI;
using TMPro;
using BELNEZA.Events;

using BELNEZA.Client;
using BELNEZA.Keystone;

namespace UI
{
    public class HubContainerController : WindowController
    {
        public Animation anim;
        public GameObject[] HubOnlyButtons;
        public GameObject[] ChapterMapOnlyButtons;
        public GameObject MoreGamesButton;
        public GameObject FizzChatButton;
        public HubButtonController[] FeatureLockButtons;
        public Image GuildsButtonIcon;

        public TextMeshProUGUI SeasonText;
        public GameObject SeasonBanner;

        public FizzPreviewChatController previewChatController;

        /// <summary>
        /// Found by name in Init and passed to LoadFX by the fly methods, so they rely on Init
        /// having run first.
        /// </summary>
        private GameObject fxReference;

        /// <summary>
        /// Written by StartCampaign, OpenPVP and OpenRainbowRoad before their FX plays; read only
        /// by FXFadeToLoading to choose the target mode.
        /// </summary>
        private flyMode currentFlyMode;

        public enum flyMode
        {
            CAMPAIGN,
            PVP,
            RAINBOW_ROAD
        };

        void Awake()
        {
            gameObject.AddComponent<FXHubListener>();
        }

        void OnEnable()
        {
            // Paired with the unregister in OnDisable, so the gacha event only reaches this window
            // while it is enabled.
            GameEventsManager.Instance.RegisterListener("EVENT_OPEN_GACHA", StartGacha);
            FizzManager.Instance.CheckForGuild();
        }

        void OnDisable()
        {
            GameEventsManager.Instance.UnregisterListener("EVENT_OPEN_GACHA", StartGacha);
        }

        public void Init(bool animateIn)
        {
            fxReference = GameObject.Find("Gacha_Stage");

            string sceneName = SceneManager.GetActiveScene().name;
            // Music and volume come from the level info entry keyed by the active scene's name, so
            // that scene needs an entry.
            AudioManager.Instance.PlayMusic(LevelInfoList.Instance.levelInfoList[sceneName].defaultMusic, LevelInfoList.Instance.levelInfoList[sceneName].musicVolume);

            if (GuildsButtonIcon != null)
            {
                // The sprite path is built from the user's guild icon name; if no sprite loads,
                // the button keeps the sprite it already had.
                Sprite guildIcon = UIManager.LoadSprite("UI/CommonIcons/GuildIcons/" + ClientManager.Instance.UserStat.GuildIcon, false, BELNEZA.AssetManager.AssetStorage.TEMPORARY);
                if (guildIcon != null)
                {
                    GuildsButtonIcon.sprite = guildIcon;
                }
            }

            // Both branches run the same completion steps; with animation they run only after the
            // HUBIntro clip finishes, without it they run at once.
            if (animateIn)
            {
                StartCoroutine(anim.PlayWithCallback("HUBIntro", () =>
                {
                    GameModeManager.Instance.GameModeObject.SendMessage("HubIntroComplete", SendMessageOptions.DontRequireReceiver);

                    HubIntroAnimCompleteEvent();
                }));
            }
            else
            {
                GameModeManager.Instance.GameModeObject.SendMessage("HubIntroComplete", SendMessageOptions.DontRequireReceiver);

                HubIntroAnimCompleteEvent();
            }

            // The banner is shown only when the text field and the season info both exist;
            // otherwise it is hidden, and the text is left untouched.
            if (SeasonText != null && PVPMainController.SeasonInfo != null)
            {

                if (SeasonBanner != null)
                {
                    SeasonBanner.SetActive(true);
                }
                SeasonText.text = string.Format(LocalizationManager.Instance.Localize("ID_17_SEASONS"), PVPMainController.SeasonInfo.CurrentSeason);
            }
            else
            {
                if (SeasonBanner != null)
                {
                    SeasonBanner.SetActive(false);
                }
            }

            // Example: a button whose feature unlocks at level 10, for a level 7 player, is locked
            // with 10 in its message. At level 10 or above this loop leaves the button as it is,
            // since nothing here unlocks buttons.
            if (Setup.FTEEnabled)
            {
                for (int i = 0; i < FeatureLockButtons.Length; i++)
                {
                    int actualLevel = GamedataManager.Instance.Gamedata.FeatureUnlock.GetUnlockLevel(FeatureLockButtons[i].Name);

                    if (actualLevel > (int)ClientManager.Instance.UserStat.Level)
                    {
                        Alert.Config lockedInfo = new Alert.Config();
                        lockedInfo.UILayer = UILayer.POPUP;

                        // Names other than these three cases get a config with only UILayer set,
                        // with no title, message or prefab.
                        switch (FeatureLockButtons[i].Name)
                        {
                            case "GEM_CRAFT":
                                {
                                    lockedInfo.Title = LocalizationManager.Instance.Localize("ID_7_3_1_LOCKED");
                                    lockedInfo.Message = string.Format(LocalizationManager.Instance.Localize("ID_GEMCRAFT_LOCKEDDESCRIPTION"), actualLevel);
                                    break;
                                }
                            case "PVP_EVENT":
                                {
                                    lockedInfo.PrefabName = "UI/17.0_DailyPvp/17.0.2_PVPLocked";
                                    lockedInfo.Title = string.Format(LocalizationManager.Instance.Localize("ID_17_0_2_PVPLOCKEDHEADER"), actualLevel);
                                    lockedInfo.Message = LocalizationManager.Instance.Localize("ID_17_0_2_PVPLOCKEDDESCRIPTION");
                                    break;
                                }
                            case "RAINBOW_ROAD":
                                {
                                    lockedInfo.PrefabName = "UI/23.0_RainbowRoad/23.0.2_RainbowLocked";
                                    lockedInfo.Title = string.Format(LocalizationManager.Instance.Localize("ID_23_0_2_RAINBOWLOCKED_HEADER"), actualLevel);
                                    lockedInfo.Message = LocalizationManager.Instance.Localize("ID_23_0_2_RAINBOWLOCKED_TEXT");
                                    break;
                                }
                        }

                        FeatureLockButtons[i].SetLocked(true, actualLevel, lockedInfo);

                        // Sent once per locked button, so three locked buttons broadcast the
                        // message three times.
                        GameEventsManager.Instance.BroadcastMessage("FTE_HUB_ON_LOAD");
                    }
                }
            }

            if (InventoryManager.Instance != null)
            {
                InventoryManager.Instance.GetPVPChestsConfig();
            }
        }

        /// <summary>
        /// Outside main mode, switches to it with OpenGacha set so the gacha opens there; already
        /// in main mode, plays the gacha animation in place.
        /// </summary>
        public void StartGacha()
        {
            if (GameModeManager.Instance.CurrentModeType != GameModeManager.GameModeType.MainMode)
            {
                MainMode.Config config = new MainMode.Config();
                config.OpenGacha = true;
                GameModeManager.Instance.SetMode(GameModeManager.GameModeType.MainMode, config);
            }
            else
            {
                GachaAnimation();
            }
        }

        /// <summary>
        /// The callback runs after the HUBOutro clip ends, and the preview chat is hidden after it.
        /// </summary>
        void Leave(Action cb)
        {
            StartCoroutine(anim.PlayWithCallback("HUBOutro", () =>
            {
                cb();

                HubOutroAnimCompleteEvent();
            }));
        }

        /// <summary>
        /// Tells the game mode object to open the gacha (with a false argument) and plays the outro
        /// without changing mode.
        /// </summary>
        void GachaAnimation()
        {
            GameModeManager.Instance.GameModeObject.SendMessage("OpenGacha", false, SendMessageOptions.DontRequireReceiver);

            StartCoroutine(anim.PlayWithCallback("HUBOutro", () =>
            {
                HubOutroAnimCompleteEvent();
            }));
        }

        /// <summary>
        /// The invisible throbber shown here stays up until SwitchMode hides it once
        /// FXFadeToLoading runs.
        /// </summary>
        public void StartCampaign()
        {
            GameModeManager.Instance.GameModeObject.SendMessage("AnimateTopBarOut", SendMessageOptions.DontRequireReceiver);
            AudioManager.Instance.PlayFromAudioBank("hub_campaign");
            AudioManager.Instance.PlayFromAudioBank("hub_whoosh");
            currentFlyMode = flyMode.CAMPAIGN;
            WindowsManager.ShowThrobber("invisible_throbber", true);

            // The callback is empty because the mode change comes from the FX path, not from the
            // outro.
            Leave(() =>
            {
            });

            FX hubCampaignFx = FXManager.Instance.LoadFX("ec_hub_campaign_default", fxReference);
            hubCampaignFx.RegisterListener(gameObject);
            hubCampaignFx.Play();
        }

        /// <summary>
        /// Each case builds a default config for its mode; SwitchMode fills in the previous mode
        /// before switching.
        /// </summary>
        void FXFadeToLoading()
        {
            switch (currentFlyMode)
            {
                case flyMode.CAMPAIGN:
                    // Warping to the campaign scene
                    CampaignMode.Config campaignConfig = new CampaignMode.Config();

                    SwitchMode(campaignConfig, GameModeManager.GameModeType.CampaignMode);
                    break;
                case flyMode.PVP:
                    // Warping to the pvp scene
                    PVPMode.Config pvpConfig = new PVPMode.Config();

                    SwitchMode(pvpConfig, GameModeManager.GameModeType.PVPMode);
                    break;
                case flyMode.RAINBOW_ROAD:
                    // Warping to the event campaign scene
                    EventCampaignMode.Config rainbowConfig = new EventCampaignMode.Config();

                    SwitchMode(rainbowConfig, GameModeManager.GameModeType.EventCampaignMode);
                    break;
            }

        }

        public void OpenGemCrafting()
        {
            AudioManager.Instance.PlayFromAudioBank("hub_gemcrafting");
            WindowsManager.Instance.OpenWindow("UI/15.0_Gem_Crafting/15.1_CraftGems", UILayer.POPUP);
        }

        /// <summary>
        /// Outside main mode the store is loaded by the new main mode with the Specials filter, and
        /// no sound plays here. In main mode the store popup opens directly with its sound, and no
        /// filter is set by this method.
        /// </summary>
        public void OpenStore()
        {
            if (GameModeManager.Instance.CurrentModeType != GameModeManager.GameModeType.MainMode)
            {
                MainMode.Config config = new MainMode.Config();
                config.WindowToLoad = "UI/9.0_Store/9.2_Store";
                config.StoreFilter = StoreController.StoreFilter.Specials;
                GameModeManager.Instance.SetMode(GameModeManager.GameModeType.MainMode, config);
            }
            else
            {
                AudioManager.Instance.PlayFromAudioBank("hub_store");
                WindowsManager.Instance.OpenWindow("UI/9.0_Store/9.2_Store", UILayer.POPUP);
            }
        }

        /// <summary>
        /// Unlike StartGacha, this always goes through a mode switch, even when main mode is
        /// already active.
        /// </summary>
        public void OpenGacha()
        {
            AudioManager.Instance.PlayFromAudioBank("hub_gacha");
            MainMode.Config config = new MainMode.Config();
            config.OpenGacha = true;
            SwitchMode(config, GameModeManager.GameModeType.MainMode);
        }

        public void OpenPrismShop()
        {
            AudioManager.Instance.PlayFromAudioBank("hub_prismshop");
            // Relies on the opened store window carrying a StoreController so it can be set to the
            // Prism filter.
            WindowsManager.Instance
                .OpenWindow("UI/9.0_Store/9.2_Store", UILayer.POPUP)
                .GetComponent<StoreController>().Init(StoreController.StoreFilter.Prism);
        }

        public void OpenMailbox()
        {
            AudioManager.Instance.PlayFromAudioBank("hub_mailbox");
            WindowsManager.Instance.OpenWindow("UI/10.0_Mailbox/10_Mailbox", UILayer.POPUP);
        }

        /// <summary>
        /// The link comes from the game data string constant; when it is missing or empty, a fixed
        /// store address is used instead.
        /// </summary>
        public void OpenMoreGames()
        {
            AudioManager.Instance.PlayFromAudioBank("hub_store");
            // Load more games url
            string moreGamesUrl = string.Empty;
            moreGamesUrl = GamedataManager.Instance.Gamedata.Constants.GetStringConstant("url_rouge_moregames_android");

            if (string.IsNullOrEmpty(moreGamesUrl))
            {
                moreGamesUrl = "http://play.google.com/store/apps/dev?id=YOUR_DEVELOPER_ID";
            }

            if (!string.IsNullOrEmpty(moreGamesUrl))
            {
                Application.OpenURL(moreGamesUrl);
            }
        }

        /// <summary>
        /// Sets up book mode with the quest HUD, camera clip and FTE id. The Book of Records popup
        /// opens in the SetMode callback, so it only appears once the mode switch completes.
        /// </summary>
        public void OpenBookOfRecords()
        {
            AudioManager.Instance.PlayFromAudioBank("hub_bookofrecords");
            BookMode.Config modeConfig = new BookMode.Config();
            modeConfig.HudPrefab = "UI/3.0_Quests/3.1_Quest";
            modeConfig.CamClip = "s_frontend_oz_book_no_tray";
            modeConfig.FTE_ID = "fte_quests";

            SwitchMode(modeConfig, GameModeManager.GameModeType.BookMode, () =>
            {
                WindowsManager.Instance.OpenWindow("UI/3.0_Quests/3_BookOfRecords", UILayer.POPUP);
            });
        }

        /// <summary>
        /// The loadout HUD is picked by screen ratio: the standard prefab for STANDARDSCREEN and
        /// the 43 variant for every other ratio. SetMode is called directly, so the throbber is not
        /// touched here.
        /// </summary>
        public void OpenAbilities()
        {
            BookMode.Config modeConfig = new BookMode.Config();
            if (WindowsManager.Instance.GetScreenRatio() == ScreenRatio.STANDARDSCREEN)
            {
                modeConfig.HudPrefab = "UI/7.0_Abilities/7.1.1_AbilityLoadout";
            }
            else
            {
                modeConfig.HudPrefab = "UI/7.0_Abilities/7.1.1_AbilityLoadout43";
            }
            modeConfig.PrevModeType = GameModeManager.Instance.CurrentModeType;
            modeConfig.PrevModeData = GameModeManager.Instance.CurrentModeData;
            GameModeManager.Instance.SetMode(GameModeManager.GameModeType.BookMode, modeConfig, null, true);
        }

        /// <summary>
        /// Records the current mode and its data so character management knows where it came from,
        /// calling SetMode directly without SwitchMode.
        /// </summary>
        public void OpenHeroes()
        {
            CharacterManagementMode.Config config = new CharacterManagementMode.Config();
            config.PrevModeType = GameModeManager.Instance.CurrentModeType;
            config.PrevModeData = GameModeManager.Instance.CurrentModeData;
            GameModeManager.Instance.SetMode(GameModeManager.GameModeType.CharacterManagementMode, config);
        }

        /// <summary>
        /// Same fly sequence as StartCampaign, with PVP as the mode FXFadeToLoading will pick.
        /// </summary>
        public void OpenPVP()
        {
            WindowsManager.ShowThrobber("invisible_throbber", true);
            GameModeManager.Instance.GameModeObject.SendMessage("AnimateTopBarOut", SendMessageOptions.DontRequireReceiver);
            AudioManager.Instance.PlayFromAudioBank("hub_pvp");
            AudioManager.Instance.PlayFromAudioBank("hub_whoosh");
            currentFlyMode = flyMode.PVP;

            Leave(() =>
            {
            });

            FX hubPVPFx = FXManager.Instance.LoadFX("ec_hub_pvp_default", fxReference);
            hubPVPFx.RegisterListener(gameObject);
            hubPVPFx.Play();
        }

        public void OpenGuilds()
        {
            GuildMode.Config config = new GuildMode.Config();
            SwitchMode(config, GameModeManager.GameModeType.GuildMode);
        }

        /// <summary>
        /// When chat is disabled, the player gets an alert and the mode stays as it is.
        /// </summary>
        public void OpenFizzChat()
        {
            if (!BELNEZA.Client.FizzManager.Instance.IsChatEnabled())
            {
                ShowChatDisabledMessage();
                return;
            }
            FizzChatMode.Config config = new FizzChatMode.Config();
            config.PrevModeType = GameModeManager.Instance.CurrentModeType;
            SwitchMode(config, GameModeManager.GameModeType.FizzChatMode);
        }
        
        /// <summary>
        /// Same fly sequence as StartCampaign, leading to the event campaign mode.
        /// </summary>
        public void OpenRainbowRoad()
        {
            AudioManager.Instance.PlayFromAudioBank("hub_rainbow");
            WindowsManager.ShowThrobber("invisible_throbber", true);
            GameModeManager.Instance.GameModeObject.SendMessage("AnimateTopBarOut", SendMessageOptions.DontRequireReceiver);
            currentFlyMode = flyMode.RAINBOW_ROAD;

            Leave(() =>
            {
            });

            FX rainbowRoadFx = FXManager.Instance.LoadFX("ec_hub_rainbow_road_default", fxReference);
            rainbowRoadFx.RegisterListener(gameObject);
            rainbowRoadFx.Play();
        }

        /// <summary>
        /// Same book mode setup and follow-up popup as OpenBookOfRecords.
        /// </summary>
        public void OpenQuests()
        {
            AudioManager.Instance.PlayFromAudioBank("hub_bookofrecords");
            BookMode.Config modeConfig = new BookMode.Config();
            modeConfig.HudPrefab = "UI/3.0_Quests/3.1_Quest";
            modeConfig.CamClip = "s_frontend_oz_book_no_tray";
            modeConfig.FTE_ID = "fte_quests";
            SwitchMode(modeConfig, GameModeManager.GameModeType.BookMode, () =>
            {
                WindowsManager.Instance.OpenWindow("UI/3.0_Quests/3_BookOfRecords", UILayer.POPUP);
            });
        }

        /// <summary>
        /// Switches to main mode with a default config; unlike SwitchMode, the previous mode is not
        /// recorded.
        /// </summary>
        public void GoToHub()
        {
            MainMode.Config mainModeConfig = new MainMode.Config();
            GameModeManager.Instance.SetMode(GameModeManager.GameModeType.MainMode, mainModeConfig);
        }

        /// <summary>
        /// Null entries in the array are skipped, not treated as errors.
        /// </summary>
        public void ToggleHubButtons(bool on)
        {
            for (int i = 0; i < HubOnlyButtons.Length; i++)
            {
                if (HubOnlyButtons[i] != null)
                {
                    HubOnlyButtons[i].SetActive(on);
                }
            }
        }

        public void ToggleChapterMapButtons(bool on)
        {
            for (int i = 0; i < ChapterMapOnlyButtons.Length; i++)
            {
                if (ChapterMapOnlyButtons[i] != null)
                {
                    ChapterMapOnlyButtons[i].SetActive(on);
                }
            }
        }

        /// <summary>
        /// Shows an alert with no close button and one Continue button whose action does nothing.
        /// </summary>
        static void ShowChatDisabledMessage()
        {
            string title = LocalizationManager.Instance.Localize("ID_CHAT_DISABLE_TITLE");
            string message = LocalizationManager.Instance.Localize("ID_CHAT_DISABLE_DESC");
            string buttonContinue = LocalizationManager.Instance.Localize("ID_BUTTON_CONTINUE");

            Alert.Config config = new Alert.Config
            {
                Title = title,
                Message = message,
                ShowClose = false,
                WindowActions = new System.Collections.Generic.List<Action>() { () => { } },
                ButtonInfo = new System.Collections.Generic.List<string>() { buttonContinue },
                PrefabName = "UI/Windows/GenericPopupDialogue"
            };

            Alert.Show(config);
        }

        /// <summary>
        /// Hides the invisible throbber raised by the fly methods, copies the current mode type and
        /// data into the config, then switches. The optional callback runs when SetMode completes,
        /// and only if it is not null.
        /// </summary>
        private void SwitchMode(BaseModeConfig config, GameModeManager.GameModeType type, Action cb = null)
        {
            WindowsManager.HideThrobber("invisible_throbber", true);
            config.PrevModeType = GameModeManager.Instance.CurrentModeType;
            config.PrevModeData = GameModeManager.Instance.CurrentModeData;
            GameModeManager.Instance.SetMode(type, config, () =>
            {
                if (cb != null)
                {
                    cb();
                }
            });
        }

        /// <summary>
        /// If chat is disabled, pending FIZZ_CHAT notifications are cleared and the preview is
        /// hidden. If chat is enabled but no preview channel id is set, the preview is also hidden.
        /// Otherwise the preview is shown for that channel.
        /// </summary>
        private void ShowPreviewChat()
        {
            if (!BELNEZA.Client.FizzManager.Instance.IsChatEnabled())
            {
                BELNEZA.Events.NotificationsManager.Instance.RemoveAllNotifications(NotificationType.FIZZ_CHAT);
            }

            if (!BELNEZA.Client.FizzManager.Instance.IsChatEnabled() || String.IsNullOrEmpty(FizzManager.Instance.PreviewChannelId))
            {
                previewChatController.gameObject.SetActive(false);
                return;
            }

            previewChatController.gameObject.SetActive(true);
            previewChatController.Init(FizzManager.Instance.PreviewChannelId);
        }

        private void HidePreviewChat()
        {
            previewChatController.gameObject.SetActive(false);
        }

        /// <summary>
        /// Reached after the intro, whether it was animated or skipped in Init.
        /// </summary>
        private void HubIntroAnimCompleteEvent()
        {
            ShowPreviewChat();
        }

        /// <summary>
        /// Reached after every outro played by Leave or GachaAnimation.
        /// </summary>
        private void HubOutroAnimCompleteEvent()
        {
            HidePreviewChat();
        }
    }
}
