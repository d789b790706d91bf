/*
 * Sets up one wave row of a scrolling track. It builds a widget for each distinct enemy in the
 * wave's battle, writes the first hazard title, sets the wave label with an optional guaranteed
 * reward, and plays a state animation. Init stores the Config and then runs SetUpWave and
 * SetUpState, both of which read _config. PlayCompleteAnimation can be called afterwards to
 * animate a wave into the completed state.
 */
using System;
using System.Collections.Generic;
using static BELNEZA.AssetManager;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Keystone;
using BELNEZA.Keystone.UI;
using BELNEZA.Client.Model;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class RainbowRoadWaveCellController : ScrollViewCell
    {
        /// <summary>
        /// Clip names played on StateAnim. The immediate complete clip is used for waves that are
        /// already done, while the plain complete clip is used by PlayCompleteAnimation.
        /// </summary>
        private const string ANIM_ACTIVE = "RainbowWaveActive";
        private const string ANIM_COMPLETE = "RainbowWaveComplete";
        private const string ANIM_LOCKED = "RainbowWaveLocked";
        private const string ANIM_COMPLETE_IMMEDIATE = "RainbowWaveCompleteImmediate";

        public class Config
        {
            public int Wave;
            public bool Unlocked;
            public bool Completed;
            public CampaignData CampaignData;
            public Node Node;
        }

        public Transform EnemyContainer;
        public Animation StateAnim;
        public Image Icon;
        public TextMeshProUGUI WaveText;
        public TextMeshProUGUI RewardText;
        public TextMeshProUGUI ModifierText;

        /// <summary>
        /// Objects that the state clips switch on; SetUpState turns them all off before playing a
        /// new clip.
        /// </summary>
        public GameObject[] AnimResetObjects;

        private Config _config;

        public void Init(Config config)
        {
            _config = config;

            SetUpWave();
            SetUpState();

            WaveText.text = String.Format(LocalizationManager.Instance.Localize("ID_CALLOUT_WAVE"), config.Wave);
            CampaignData campaign = config.CampaignData;
            // The chapter number picks the icon, so chapter 3 loads "rainbow_3".
            if (campaign != null)
            {
                string iconPath = "UI/CommonIcons/MapIcons/rainbow_" + campaign.Chapter;
                Icon.sprite = UIManager.LoadSprite(iconPath);

                // When a guaranteed reward exists, a currency sprite goes in front of the wave
                // label and only the first entry's value is shown. Otherwise the reward text is
                // hidden and blanked.
                if (campaign.GuaranteedBronze != null && campaign.GuaranteedBronze.Count > 0)
                {
                    WaveText.text = String.Format("<sprite=\"currency\" index={0}>", 5) + " " + WaveText.text;
                    RewardText.gameObject.SetActive(true);
                    RewardText.text = String.Format("<sprite=\"currency\" index={0}>", 4) + " " + campaign.GuaranteedBronze[0].GetValue();
                }
                else
                {
                    RewardText.gameObject.SetActive(false);
                    RewardText.text = string.Empty;
                }
            }
        }

        /// <summary>
        /// Runs as a coroutine on this cell, and onComplete is passed along to PlayWithCallback
        /// with the complete clip.
        /// </summary>
        public void PlayCompleteAnimation(Action onComplete)
        {
            StartCoroutine(StateAnim.PlayWithCallback(ANIM_COMPLETE, onComplete));
        }

        private void SetUpWave()
        {
            if (_config == null)
            {
                return;
            }

            // With no battle the method stops here, so enemy widgets and modifier text from a
            // previous Init stay as they were.
            BattleData battleData = _config.CampaignData.GetBattle();
            if (battleData == null)
            {
                return;
            }

            //Reset
            for (int i = EnemyContainer.childCount-1; i >=0; i--)
            {
                // Removes enemy widgets built by an earlier Init before the new ones are added.
                Destroy(EnemyContainer.GetChild(i).gameObject);
            }

            //Unique IDS
            Dictionary<string, EnemyConfig> enemyIdList = new Dictionary<string, EnemyConfig>();
            // Groups enemies by ID and skips null slots. Enemies [A, A, B] give two entries: A
            // with Count 2 and B with Count 1.
            foreach (Character character in battleData.Enemies)
            {
                if (character == null)
                {
                    continue;
                }

                if (enemyIdList.ContainsKey(character.ID))
                {
                    enemyIdList[character.ID].Count++;
                }
                else
                {
                    EnemyConfig tmp = new EnemyConfig();
                    tmp.Character = character;
                    tmp.Count = 1;
                    enemyIdList.Add(character.ID, tmp);
                }
            }

            List<EnemyConfig> enemyList = new List<EnemyConfig>();
            foreach (EnemyConfig value in enemyIdList.Values)
            {
                enemyList.Add(value);
            }

            // One widget per distinct enemy. Each is a freshly loaded prefab whose width follows
            // its height, with a minimum width of 55.
            for (int i = 0; i < enemyList.Count; i++)
            {
                GameObject tempObj = UIManager.LoadPrefab("UI/Widgets/EnemyCellWidget");
                AspectRatioFitter ratioFitter = tempObj.GetComponent<AspectRatioFitter>();
                ratioFitter.aspectMode = AspectRatioFitter.AspectMode.HeightControlsWidth;

                LayoutElement layoutElement = tempObj.AddComponent<LayoutElement>();
                layoutElement.minWidth = 55;

                // Passing false keeps the prefab's local layout values instead of its world
                // position when it is attached.
                tempObj.transform.SetParent(EnemyContainer, false);
                ItemCellWidgetController itemWidget = tempObj.GetComponent<ItemCellWidgetController>();
                itemWidget.Init(enemyList[i]);
            }

            // The field is optional. When present it is cleared first, then shows only the first
            // localized hazard title.
            if (ModifierText != null)
            {
                ModifierText.text = string.Empty;
                if (battleData.Hazards != null && battleData.Hazards.Count > 0)
                {
                    List<string> modifierList = HazardManager.GetHazardLocalizedTitles(battleData.Hazards);
                    if (modifierList.Count > 0)
                    {
                        ModifierText.text = modifierList[0];
                    }
                }
            }
        }

        private void SetUpState()
        {
            if (_config == null)
            {
                return;
            }
            // Stopping the clip and resetting the objects first keeps state from an earlier clip
            // from showing through on a reused cell.
            StateAnim.Stop();
            for (int i = 0; i < AnimResetObjects.Length; i++)
            {
                AnimResetObjects[i].SetActive(false);
            }

            // Completed only matters for unlocked waves; a locked wave always plays the locked
            // clip.
            if (_config.Unlocked)
            {
                if (_config.Completed)
                {
                    StateAnim.Play(ANIM_COMPLETE_IMMEDIATE);
                }
                else
                {
                    StateAnim.Play(ANIM_ACTIVE);
                }
            }
            else
            {
                StateAnim.Play(ANIM_LOCKED);
            }
        }
    }
}
