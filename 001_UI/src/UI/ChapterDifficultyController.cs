/*
 * Shows one difficulty tab of a chapter popup. SetUpDifficulty fills the lock icon and completion
 * percent from a Campaign, which is null when that difficulty has none, and selects the tab when
 * it is the chapter's highest unlocked difficulty. Select lights the glow and reports its
 * difficulty back to ChapterPopupController, which deselects the other tabs.
 */
using BELNEZA.Client.Model;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class ChapterDifficultyController : MonoBehaviour
    {
        public GameObject ActiveGlow;
        public Image DifficultyIcon;
        public GameObject LockIcon;
        public TextMeshProUGUI ProgressText;
        public TextMeshProUGUI DifficultyText;

        private ChapterPopupController _chapterController;

        private Campaign _campaign;

        public void SetUpDifficulty(ChapterPopupController controller, Campaign campaign)
        {
            _chapterController = controller;
            _campaign = campaign;

            float progress = 0.0f;

            if (campaign != null)
            {
                int highest = CampaignManager.Instance.GetHighestUnlockedDifficultyForChapter(_campaign.Chapter);
                // Completed is shown as a fraction times 100, so 0.5 shows "50%"; a null campaign
                // shows locked at "0%".
                progress = campaign.Completed;
                LockIcon.SetActive(false);

                if (highest == campaign.Difficulty)
                {
                    Select();
                }
            }
            else
            {
                LockIcon.SetActive(true);
            }

            ProgressText.text = (progress * 100) + "%";
        }

        /// <summary>
        /// Reads _campaign.Difficulty, so it assumes SetUpDifficulty received a campaign.
        /// </summary>
        public void Select()
        {
            if (!ActiveGlow.activeSelf)
            {
                ActiveGlow.SetActive(true);
            }

            _chapterController.SelectDifficulty(_campaign.Difficulty);
        }

        public void Deselect()
        {
            if (ActiveGlow.activeSelf)
            {
                ActiveGlow.SetActive(false);
            }
        }
    }
}
