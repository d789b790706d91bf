/*
 * Popup that shows a finished leaderboard result, either as a solo rank or as a guild rank with
 * the guild's icon, plus a reward amount. Claim clicks are forwarded to the action given to Init.
 */
using System;
using static BELNEZA.AssetManager;
using BELNEZA.Keystone.UI;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class RainbowRoadLeaderboardResultsController : WindowController
    {
        public GameObject SoloGroup;
        public TMPro.TextMeshProUGUI SoloRank;
        public GameObject GuildGroup;
        public Image GuildIcon;
        public TMPro.TextMeshProUGUI GuildRank;

        public TMPro.TextMeshProUGUI RewardText;

        private Action _onClaim;

        public void Init(Config config, Action onCliam)
        {
            _onClaim = onCliam;
            // A solo rank wins over a guild rank. When both strings are null or empty, neither
            // group is switched on or off, so they keep their prefab state.
            if (!string.IsNullOrEmpty(config.SoloRank))
            {
                SoloGroup.SetActive(true);
                GuildGroup.SetActive(false);
                SoloRank.text = config.SoloRank;
            }
            else if (!string.IsNullOrEmpty(config.GuildRank))
            {
                GuildGroup.SetActive(true);
                SoloGroup.SetActive(false);
                GuildRank.text = config.GuildRank;
                // The sprite path ends with the configured icon name. When loading returns null,
                // the image keeps whatever sprite it already had.
                var guildIcon = UIManager.LoadSprite("UI/CommonIcons/GuildIcons/" + config.GuildIcon, false, AssetStorage.TEMPORARY);
                if (guildIcon != null)
                {
                    GuildIcon.sprite = guildIcon;
                }
            }

            // Builds a TextMeshPro sprite tag for index 4 of the "currency" sprite asset, then the
            // amount. For example, Rewards 250 gives "<sprite="currency" index=4> 250".
            var text = string.Format("<sprite=\"currency\" index={0}>", 4) + " " + config.Rewards;
            RewardText.text = text;
        }

        public void OnClickClaim()
        {
            if (_onClaim != null)
            {
                _onClaim();
            }
        }

        /// <summary>
        /// Plain data passed to Init. Fill SoloRank for a solo result, or GuildRank and GuildIcon
        /// for a guild result.
        /// </summary>
        public class Config
        {
            public string SoloRank;
            public string GuildRank;
            public string GuildIcon;
            public int Rewards;
        }
    }
}
