/*
 * Runs a map-based hub. Awake sets each listed button's lock state from the feature unlock data
 * and caches the MapCanvasController on the same object. Most handlers return early while the map
 * camera is being dragged, so that a drag over a button does not also press it. Mode changes go
 * through SwitchMode, which copies the current mode into the new config; other handlers open popup
 * windows directly.
 */
using System;
using UnityEngine;
using CampaignMap;

using BELNEZA;

using BELNEZA.Keystone.UI;

namespace UI
{
    public class HubController : MonoBehaviour
    {
        public Animator CampaignButtonAnimator;

        public float ButtonLockedBrightnessFloat = -0.2f;

        public HubButtonController[] ButtonArray;

        private bool _allowInput = true;

        private MapCanvasController _mapCanvasController;

        public void Awake()
        {
            UpdateButtonStates();

            _mapCanvasController = this.GetComponent<MapCanvasController>();
        }

        /// <summary>
        /// Each non-null entry is looked up by Name; locked buttons get hidden. Level 0 and a null
        /// config are passed, so the HubButton gets no locked alert details from here.
        /// </summary>
        public void UpdateButtonStates()
        {
            foreach (var buttonController in ButtonArray)
            {
                if (buttonController != null)
                {
                    bool locked = BELNEZA.Client.GamedataManager.Instance.Gamedata.FeatureUnlock.IsLocked(buttonController.Name);

                    buttonController.SetLocked(locked, 0, null);
                }
            }
        }

        private void Update()
        {
            if (!_allowInput)
            {
                IsDragging();
            }
        }

        /// <summary>
        /// Reads the drag state from the map camera, so it needs the MapCanvasController cached in
        /// Awake.
        /// </summary>
        private bool IsDragging()
        {
            bool dragging = _mapCanvasController.MapCamera.IsDragging();

            return dragging;
        }

        /// <summary>
        /// Plays the button trigger, zooms the map camera and plays the campaign sound. Then it
        /// switches straight to campaign mode, with no FX step in between.
        /// </summary>
        public void StartCampaign()
        {
            if (IsDragging())
            {
                return;
            }

            CampaignButtonAnimator.SetTrigger("Play");

            _mapCanvasController.ZoomCamera(true);

            AudioManager.Instance.PlayFromAudioBank("hub_campaign");

            CampaignMode.Config campaignConfig = new CampaignMode.Config();

            SwitchMode(campaignConfig, GameModeManager.GameModeType.CampaignMode);
        }

        public void OpenGemCrafting()
        {
            if (IsDragging())
            {
                return;
            }
            
            AudioManager.Instance.PlayFromAudioBank("hub_gemcrafting");
            WindowsManager.Instance.OpenWindow("UI/15.0_Gem_Crafting/15.1_CraftGems", UILayer.POPUP);
        }

        public void OpenStore()
        {
            if (IsDragging())
            {
                return;
            }

            AudioManager.Instance.PlayFromAudioBank("hub_store");
            WindowsManager.Instance.OpenWindow("UI/9.0_Store/9.2_Store", UILayer.POPUP);
        }

        public void OpenGacha()
        {
            if (IsDragging())
            {
                return;
            }

            AudioManager.Instance.PlayFromAudioBank("hub_gacha");
            MainMode.Config config = new MainMode.Config();
            config.OpenGacha = true;
            SwitchMode(config, GameModeManager.GameModeType.MainMode);
        }

        public void OpenPrismShop()
        {
            if (IsDragging())
            {
                return;
            }
            AudioManager.Instance.PlayFromAudioBank("hub_prismshop");
            WindowsManager.Instance
                .OpenWindow("UI/9.0_Store/9.2_Store", UILayer.POPUP)
                .GetComponent<StoreController>().Init(StoreController.StoreFilter.Prism);
        }

        /// <summary>
        /// This handler has no drag check, so it runs even mid-drag.
        /// </summary>
        public void OpenMailbox()
        {
            AudioManager.Instance.PlayFromAudioBank("hub_mailbox");
            WindowsManager.Instance.OpenWindow("UI/10.0_Mailbox/10_Mailbox", UILayer.POPUP);
        }

        /// <summary>
        /// No drag check here either. The Book of Records popup opens only after the book mode
        /// switch completes.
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

        public void OpenPVP()
        {
            if (IsDragging())
            {
                return;
            }
            AudioManager.Instance.PlayFromAudioBank("hub_pvp");

            PVPMode.Config mainConfig = new PVPMode.Config();
            SwitchMode(mainConfig, GameModeManager.GameModeType.PVPMode);
        }

        public void OpenGuilds()
        {
            if (IsDragging())
            {
                return;
            }
            GuildMode.Config config = new GuildMode.Config();
            SwitchMode(config, GameModeManager.GameModeType.GuildMode);
        }

        /// <summary>
        /// Unlike the hub container's version, this does not hide a throbber; it copies the current
        /// mode type and data into the config and runs the optional callback once SetMode
        /// completes.
        /// </summary>
        private void SwitchMode(BaseModeConfig config, GameModeManager.GameModeType type, Action cb = null)
        {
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
    }
}
