/*
 * Fills one scroll-list cell that shows a place an ability can be obtained: a campaign node, the
 * gacha pool or the shop. Init turns a LocationSlotConfig into a CellConfig of image path, lock
 * state, stars and texts. SetupCell then writes that to whichever widgets are assigned, skipping
 * any that are null. The click callback and config are stored so OnClickSlot can pass the same
 * config back to the owning list. OnDestroy clears the sprites on the location and lock images.
 */
using BELNEZA.Keystone.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using BELNEZA.Client.Model;
using System;
using BELNEZA.Client.Gamedata;
using static BELNEZA.AssetManager;

namespace UI {
    public class AbilityCardLocationCell : ScrollViewCell {
        /// <summary>
        /// Display values only. StarRating defaults to -1 and is read only for unlocked campaign
        /// cells.
        /// </summary>
        public class CellConfig {
            public string ImagePath;

            public bool Unlocked;
            public int StarRating = -1;

            public string TitleText;
            public string SubtitleText;
            public string EnergyText;
        }

        public Image LocationImage;
        public Image Lock;
        public StarRatingWidgetController StarsController;
        public Image Checkmark;

        public TextMeshProUGUI ChapterText;
        public TextMeshProUGUI LocationNameText;
        public TextMeshProUGUI EnergyText;

        public GameObject EnergyGroup;

        public AbilityCellController AbilityCell;

        private UIMaterialController _imageDesatController;

        private Action<AbilityCardLocationsController.LocationSlotConfig> _onAbilityLocationSlotClicked;
        private AbilityCardLocationsController.LocationSlotConfig _locationConfig;

        public void Init(AbilityCardLocationsController.LocationSlotConfig locationConfig, Ability ability, Action<AbilityCardLocationsController.LocationSlotConfig> onAbilityLocationSlotClicked) {
            _locationConfig = locationConfig;
            _onAbilityLocationSlotClicked = onAbilityLocationSlotClicked;

            // Campaign cells get their unlock state and star count from CampaignManager by
            // chapter, difficulty and node. The image path is the icon prefix followed by the
            // battle's SceneID.
            if (_locationConfig.CampaignMode) {
                CampaignData campaignData = _locationConfig.LocationData;

                CellConfig cellConfig = new CellConfig() {
                    ImagePath = "UI/CommonIcons/Quests/icon_quest_" + campaignData.GetBattle().SceneID,
                    
                    Unlocked = CampaignManager.Instance.IsNodeUnlocked(campaignData.Chapter, campaignData.Difficulty, campaignData.Node),
                    StarRating = CampaignManager.Instance.GetNodeStars(campaignData.Chapter, campaignData.Difficulty, campaignData.Node),

                    TitleText = string.Format(LocalizationManager.Instance.Localize("ID_2_1_1_CHAPTER"), campaignData.Chapter),
                    SubtitleText = campaignData.GetLocalizedName(),
                    EnergyText = string.Format("<sprite=\"currency\" index={0}>", 1) + campaignData.EnergyRequired.ToString()
                };

                SetupCell(cellConfig);
            } else {
                // Non-campaign cells are always unlocked, have no energy text and show no stars.
                // OpenGacha chooses between the gacha and shop art and texts.
                CellConfig cellConfig = new CellConfig();

                if (_locationConfig.OpenGacha) {
                    cellConfig.ImagePath = "UI/CommonIcons/Quests/icon_quest_pool_of_wonders";
                    cellConfig.TitleText = LocalizationManager.Instance.Localize("ID_HUB_POOLOFWONDERS");
                    cellConfig.SubtitleText = LocalizationManager.Instance.Localize("ID_7_3_1_LOCATIONS_GACHA_CELL_DESCRIPTION");
                } else {
                    cellConfig.ImagePath = "UI/CommonIcons/Quests/icon_quest_shops";
                    cellConfig.TitleText = LocalizationManager.Instance.Localize("ID_HUB_SHOPS");
                    cellConfig.SubtitleText = LocalizationManager.Instance.Localize("ID_7_3_1_LOCATIONS_SHOPS_CELL_DESCRIPTION");
                }

                cellConfig.Unlocked = true;
                SetupCell(cellConfig);
            }

            if (AbilityCell != null) {
                // The ability widget is filled the same way for every kind of location.
                AbilityCell.Init(ability, 0, false);
            }
        }

        private void SetupCell(CellConfig config) {
            if (ChapterText != null) {
                ChapterText.text = config.TitleText;
            }

            if (LocationNameText != null) {
                LocationNameText.text = config.SubtitleText;
            }

            if (EnergyText != null) {
                EnergyText.text = config.EnergyText;
            }

            if (EnergyGroup != null) {
                // Energy is shown only for campaign cells, because EnergyText stays null for the
                // others.
                EnergyGroup.gameObject.SetActive(_locationConfig.CampaignMode);
            }

            if (Checkmark != null) {
                // The checkmark is always hidden by this code.
                Checkmark.gameObject.SetActive(false);
            }

            if(StarsController != null)
            {
                StarsController.ToggleStars(_locationConfig.CampaignMode);
                if (_locationConfig.CampaignMode)
                {
                    if (config.Unlocked)
                    {
                        StarsController.SetStarRatingImmediate(config.StarRating);
                    }
                    else
                    {
                        // Locked campaign nodes show zero stars whatever rating is stored.
                        StarsController.SetStarRatingImmediate(0);
                    }
                }
            }
            
            if (Lock != null) {
                Lock.gameObject.SetActive(!config.Unlocked);
            }

            if (LocationImage != null) {
                Sprite locationSprite = UIManager.LoadSprite(config.ImagePath, false, AssetStorage.TEMPORARY);
                // If the load returns null, the image keeps whatever sprite it already had.
                if (locationSprite != null) {
                    LocationImage.sprite = locationSprite;
                }

                // The desaturation controller is looked up once and cached. Locked cells get a
                // value of 1 and unlocked cells 0.
                if (_imageDesatController == null) {
                    _imageDesatController = LocationImage.GetComponent<UIMaterialController>();
                }

                if (_imageDesatController != null) {
                    if (!config.Unlocked) {
                        _imageDesatController.desaturation = 1f;
                    } else {
                        _imageDesatController.desaturation = 0f;
                    }
                }
            }
        }

        public void OnClickSlot() {
            // Does nothing until Init has stored a callback.
            if (_onAbilityLocationSlotClicked != null) {
                _onAbilityLocationSlotClicked(_locationConfig);
            }
        }

        private void OnDestroy() {
            if (LocationImage != null) {
                LocationImage.sprite = null;
            }

            if (Lock != null) {
                Lock.sprite = null;
            }
        }
    }
}
