/*
 * Fills a level-up popup for either a character or the player, and the branch depends on whether a
 * new character snapshot is passed to Init. For a character it shows the header, the portrait, the
 * stat changes between the old and new levels and the change in might. For the player it shows the
 * previous and current level and maximum PVE energy, lists the unlocked features, and grants and
 * displays the level-up rewards. It keeps the reward list non-interactive until the level-up
 * effect calls back. OnClickNext opens the next results window, closes this one and sends an event
 * through the Adjust SDK.
 */
using BELNEZA.Keystone.UI;
using System.Collections.Generic;
using UnityEngine;
using BELNEZA;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Client.Gamedata;
using static BELNEZA.AssetManager;
using BELNEZA.Events;
using TMPro;
using UnityEngine.EventSystems;

namespace UI
{
    public class LevelUpPopupController : WindowController
    {
        public TextMeshProUGUI Name;
        public TextMeshProUGUI Level;
        public UnityEngine.UI.Image Icon;
        public LevelUpStatsDisplayController Stats;
        public LevelUpStatWidgetController Might;
        public Color Row1Color;
        public Color Row2Color;

        public TextMeshProUGUI PreviousLevel;
        public TextMeshProUGUI CurrentLevel;
        public TextMeshProUGUI PreviousEnergy;
        public TextMeshProUGUI CurrentEnergy;
        public TextMeshProUGUI FeaturesUnlocked;
        public NodePopupTreasuresController RewardsList;
        public CanvasGroup TreasureCanvasGroup;
        public FXUIController LevelUpFX;

        /// <summary>
        /// The level-up broadcast and the level text happen before the branch, so both kinds of
        /// popup send them. In the character branch, oldCharacter is read together with
        /// newCharacter, so the caller passes both.
        /// </summary>
        public void Init(int level, Character oldCharacter = null, Character newCharacter = null)
        {
            this.Level.text = level.ToString();

            GameEventsManager.Instance.BroadcastMessage("ON_PLAYER_LEVEL_UP");

            if (newCharacter != null) {
                AudioManager.Instance.PlayFromAudioBank("ui_fx_char_levelup_open");
                Name.text = string.Format(LocalizationManager.Instance.Localize("ID_1_CHARACTER_LEVELUP_HEADER"), newCharacter.GetCharacterData().GetLocalizedName());
                Icon.sprite = UIManager.LoadSprite("Dialog_Bundle/Portraits/" + newCharacter.ID + "_happy", true, AssetStorage.TEMPORARY);
                List<StatInfo> statDataList = newCharacter.GetStatData().GetStatInfoList();
                // The stat rows compare the old and new character levels, cast to int, and use the
                // two configured row colors.
                Stats.SetStats(statDataList, (int)oldCharacter.Level, (int)newCharacter.Level, Row1Color, Row2Color);
                Might.Set("might", GameplayUtility.CalculateActorMight(oldCharacter, oldCharacter.Evolution), GameplayUtility.CalculateActorMight(newCharacter, newCharacter.Evolution), true);
                // The might widget's Play trigger is not fired here. It is handed to the stats
                // animation as a callback, so its timing comes from that animation.
                Stats.PlayStatsAnimation(() => { Might.Animator.SetTrigger("Play");}, true);
            }
            else {
                AudioManager.Instance.PlayFromAudioBank("ui_fx_player_levelup_open");
                // The experience rows are looked up by primary key at level - 1 and at level. For
                // example, level 5 reads rows 4 and 5 for the previous and current energy caps.
                PlayerExperienceData playerExperienceDataPrevious = GamedataManager.Instance.Gamedata.PlayerExperience.FindByPK(level - 1);
                PlayerExperienceData playerExperienceDataCurrent = GamedataManager.Instance.Gamedata.PlayerExperience.FindByPK(level);

                PreviousLevel.text = (level - 1).ToString();
                CurrentLevel.text = level.ToString();

                PreviousEnergy.text = "<sprite=\"currency\" index=1> " + playerExperienceDataPrevious.MaxPVEEnergy;
                CurrentEnergy.text = "<sprite=\"currency\" index=1> " + playerExperienceDataCurrent.MaxPVEEnergy;

                // The localized unlock names are added to the existing text and separated by
                // newlines, with none after the last. For example, two IDs give "A\nB". A null or
                // empty list shows the localized "none" text instead.
                if (playerExperienceDataCurrent.UnlockIDs != null && playerExperienceDataCurrent.UnlockIDs.Count > 0) {
                    for (int i = 0; i < playerExperienceDataCurrent.UnlockIDs.Count; i++) {
                        FeaturesUnlocked.text += LocalizationManager.Instance.Localize(playerExperienceDataCurrent.UnlockIDs[i]);
                        if (i < playerExperienceDataCurrent.UnlockIDs.Count - 1) {
                            FeaturesUnlocked.text += "\n";
                        }
                    }
                }
                else {
                    FeaturesUnlocked.text = LocalizationManager.Instance.Localize("ID_ITEM_NONE");
                }

                List<NodePopupTreasuresController.TreasureConfig> treasureConfigs = new List<NodePopupTreasuresController.TreasureConfig>();
                List<IConsumable> consumables = Consumables.GetRewardConsumables(playerExperienceDataCurrent.LevelUpRewards);
                // The rewards are applied to the client with the source "level_up" before the
                // display list is built. Null entries are skipped only when building the display
                // list.
                Consumables.UpdateClientWithDrops(consumables, "level_up");
                foreach (IConsumable consumable in consumables) {
                    if (consumable == null) {
                        continue;
                    }
                    NodePopupTreasuresController.TreasureConfig cfg = new NodePopupTreasuresController.TreasureConfig();
                    cfg.Treasure = consumable;
                    cfg.Count = consumable.GetQuantity();
                    // Each reward is shown as not yet obtained, with its own quantity as the
                    // count.
                    cfg.Obtained = false;
                    treasureConfigs.Add(cfg);
                }

                RewardsList.Init(treasureConfigs, true);
                RewardsList.ScrollView.SetDirty();

                // Clicking on the rewards stays blocked until LevelUpFX invokes the registered
                // callback, which turns interaction back on.
                TreasureCanvasGroup.interactable = false;
                LevelUpFX.RegisterCallback(() => {
                    TreasureCanvasGroup.interactable = true;
                });
            }

            // Upgradable notifications are refreshed at the end of both branches.
            CharacterManager.Instance.UpdateUpgradableNotifications();
        }

        public void OnClickNext()
        {
            // The next results window is opened on the popup layer before this popup closes.
            WindowsManager.Instance.OpenWindow("UI/1.0_Results/0.6_PlayerStatsUp", UILayer.POPUP);
            Close();


            // The tracking event is built from this token and sent after the windows are swapped.
            string eventToken = "YOUR_ADJUST_EVENT_TOKEN";//new level
            com.adjust.sdk.AdjustEvent adjustEvent = new com.adjust.sdk.AdjustEvent(eventToken);
            com.adjust.sdk.Adjust.trackEvent(adjustEvent);
        }
    }

}
