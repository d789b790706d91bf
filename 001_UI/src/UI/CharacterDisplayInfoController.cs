/*
 * Fills a character summary panel from a Character and a UserStat, falling back to the client's
 * own stats when none is passed. It shows the name, level, portrait and affinity icons, XP bar,
 * remaining health and might. Every widget is optional and skipped when unassigned. Init computes
 * might last through UpdateCharacterMight, which callers can rerun after loadout changes, and
 * PlayMightPulse restarts the pulse animation.
 */
using BELNEZA.Client.Gamedata;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class CharacterDisplayInfoController : MonoBehaviour
    {
        public TextMeshProUGUI CharacterName;
        public TextMeshProUGUI CharacterLevel;
        public TextMeshProUGUI CharacterMight;
        public Image CharacterImage;
        public Image CharacterAffinity;
        public ProgressBarWidgetController CharacterXPProgress;
        public Animation MightPulse;

        //health
        public ProgressBarWidgetController CharacterHealthBar;
        public TextMeshProUGUI CharacterHealthText;
        public Image CharacterHealthImage;

        /// <summary>
        /// Holds the last might computed, and is updated only when the CharacterMight label is
        /// assigned.
        /// </summary>
        public int CharacterMightValue { get; set; }

        public void Init(Character character, UserStat stat = null)
        {
            if (CharacterName != null)
            {
                CharacterName.text = character.GetCharacterData().GetLocalizedName();
            }

            UserStat userStat = stat;
            if (userStat == null)
            {
                userStat = ClientManager.Instance.UserStat;
            }

            // Level and XP come from the account stats, not from the character.
            int level = userStat.Level;
            int xp = userStat.XP;

            if (CharacterLevel != null)
            {
                CharacterLevel.text = level.ToString();
            }

            if (CharacterImage != null)
            {
                CharacterImage.sprite = UIManager.LoadSprite("UI/CommonIcons/icon_" + character.ID, false, BELNEZA.AssetManager.AssetStorage.TEMPORARY);
            }

            if (CharacterAffinity != null)
            {
                // The affinity enum name is lowercased into the icon path after "icon_attack_".
                CharacterAffinity.sprite = UIManager.LoadSprite("UI/CommonIcons/Card/icon_attack_" + character.GetCharacterData().AffinityType.ToString().ToLower(), false, BELNEZA.AssetManager.AssetStorage.TEMPORARY);
            }

            if (CharacterXPProgress != null)
            {
                // The level cap comes from the "grow_lvl_cap" constant, defaulting to 100; exactly
                // at the cap the bar is full and shows the max-level text.
                int LevelCap = GameplayUtility.ParseConstant("grow_lvl_cap", 100, false);

                if (level == LevelCap)
                {
                    CharacterXPProgress.Set(1.0f, LocalizationManager.Instance.Localize("ID_TOPBAR_MAX_LEVEL"));
                }
                else
                {
                    // Progress is XP over the next level's requirement: 150 XP toward 600 gives
                    // 0.25 and "150/600". expReq is a float, so the division is not integer
                    // division.
                    float expReq = GamedataManager.Instance.Gamedata.PlayerExperience.FindByPK(level + 1).XpReq;

                    CharacterXPProgress.Set(xp / expReq, xp + "/" + expReq);
                }
            }

            //health
            if(CharacterHealthBar != null)
            {
                // Remaining health is max minus used, clamped at 0: 120 used of 100 shows "0/100"
                // with progress 0, and that ratio also picks the icon colour.
                int usedHealth = EventBattleUtility.GetCharacterHealthUsed(character.ID);
                int maxHealth = character.GetMaxHealth();

                int remainingHealth = maxHealth - usedHealth;
                if(remainingHealth < 0)
                {
                    remainingHealth = 0;
                }
                float progress = (float)remainingHealth / maxHealth;

                CharacterHealthBar.Set(progress, string.Empty);

                if(CharacterHealthText != null)
                {
                    CharacterHealthText.text = remainingHealth  + "/" + maxHealth;
                }

                if (CharacterHealthImage != null)
                {
                    CharacterHealthImage.color = UIColorsHelper.GetHealthColor(progress);
                }
            }

            UpdateCharacterMight(character);
        }

        public void UpdateCharacterMight(Character character)
        {
            if (CharacterMight != null)
            {
                CharacterMightValue = GameplayUtility.CalculateActorMight(character, character.Evolution);
                CharacterMight.text = CharacterMightValue.ToString();
            }
        }

        public void PlayMightPulse()
        {
            if (MightPulse != null)
            {
                // Stopping first makes a pulse already playing restart from the beginning.
                if (MightPulse.isPlaying)
                {
                    MightPulse.Stop();
                }

                MightPulse.Play();
            }
        }
    }
}
