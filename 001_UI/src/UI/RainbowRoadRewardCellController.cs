/*
 * Fills one reward row from a RainbowRoadRewardsController.Config. The row gets a place icon for
 * low levels, a position label and a reward amount. The position label is a single level, a level
 * range or an open-ended final tier, and the reward amount has a currency sprite tag in front of
 * it.
 */
using System;
using BELNEZA.Keystone.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class RainbowRoadRewardCellController : ScrollViewCell
    {
        public Image PositionIcon;
        public TextMeshProUGUI PositionText;
        public TextMeshProUGUI RewardsText;

        public void Init(RainbowRoadRewardsController.Config config)
        {
            // Only levels of 3 or less get an icon, and its path ends in the level number, so
            // level 2 loads "icon_leaderboard_place_2". If the sprite fails to load, the icon
            // keeps its previous sprite and active state.
            if (config.Level <= 3)
            {
                string iconPath = "UI/CommonIcons/LeaderboardIcons/icon_leaderboard_place_" + config.Level;
                Sprite tmp = UIManager.LoadSprite(iconPath);
                if (tmp != null)
                {
                    PositionIcon.sprite = tmp;
                    PositionIcon.gameObject.SetActive(true);
                }
            }
            else
            {
                PositionIcon.gameObject.SetActive(false);
            }

            // With Level 4 and LevelTo 10 the label reads "4 - 10", or "4+" on the last cell, and
            // is left-aligned. When the bounds are equal or LevelTo is lower, the label is just
            // the centred level.
            if (config.LevelTo > config.Level)
            {
                if (config.LastCell)
                {
                    PositionText.text = config.Level + "+";
                }
                else
                {
                    PositionText.text = config.Level + " - " + config.LevelTo;

                }
                PositionText.alignment = TextAlignmentOptions.Left;
            }
            else
            {
                PositionText.text = config.Level.ToString();
                PositionText.alignment = TextAlignmentOptions.Center;
            }

            RewardsText.text = String.Format("<sprite=\"currency\" index={0}>", 4) + " " + config.Reward;
        }
    }
}
