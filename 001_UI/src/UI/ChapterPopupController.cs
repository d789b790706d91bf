/*
 * Chapter popup with exactly three difficulty tabs, where tab i stands for difficulty i + 1.
 * SetUpPopup gives each tab its campaign and labels the chapter. The tabs call SelectDifficulty
 * back, which records the choice and deselects the other tabs, and OnPressGo forwards to the map
 * controller only once a difficulty is chosen.
 */
using CampaignMap;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using BELNEZA.Keystone.UI;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace UI
{
    public class ChapterPopupController : WindowController
    {
        public Image Background;
        public TextMeshProUGUI ChapterText;
        public TextMeshProUGUI TitleText;
        public TextMeshProUGUI StoryText;
        public ChapterDifficultyController[] DiffControllers;
        public TextMeshProUGUI EnemyInfo;
        public Transform TreasureContainer;

        private MapObjectController _mapController;
        /// <summary>
        /// Stays 0 until a tab is selected; OnPressGo treats 0 as no choice.
        /// </summary>
        private int _diffSelected;

        public void SetUpPopup(int chapter, MapObjectController controller)
        {
            // Setup stops with an error log unless exactly three tabs are wired.
            if (DiffControllers.Length != 3)
            {
                Debug.LogError("References to the 3 difficulties are missing!");
                return;
            }

            _mapController = controller;

            for (int i = 0; i < DiffControllers.Length; ++i)
            {
                Campaign campaign = CampaignManager.Instance.FindByChapterAndDifficulty(chapter, i + 1);
                DiffControllers[i].SetUpDifficulty(this, campaign);
            }

            ChapterText.text = "Chapter " + chapter;
        }

        public void SelectDifficulty(int difficulty)
        {
            _diffSelected = difficulty;

            for (int i = 0; i < DiffControllers.Length; ++i)
            {
                // The tab at index difficulty − 1 is skipped: difficulty 2 keeps index 1 and
                // deselects indexes 0 and 2.
                if (i + 1 == difficulty)
                {
                    continue;
                }
                DiffControllers[i].Deselect();
            }
        }

        public void OnPressOpening()
        {
        }

        public void OnPressClosing()
        {
        }

        public void OnPressGo()
        {
            if (_diffSelected == 0)
            {
                return;
            }

            _mapController.SelectChapter();
        }
    }
}
