/*
 * Shows a PvP season result letter. SetConfig fills the header, the solo rank and an optional
 * guild rank. ClaimPvpSeasonRewards runs the stored claim action at most once and shows a throbber
 * while it runs. When the action's callback fires, the window waits one second, hides the throbber
 * and closes.
 */
using System;
using UI;
using Gameplay;
using Tools;
using BELNEZA.Keystone.UI;

using Object = UnityEngine.Object;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Helpers;
using UnityEngine.EventSystems;
using Event = Tools.Event;

namespace UI
{
    [Serializable]
    public class PVPSeasonResultsController : RewardLetterController
    {
        public class Config
        {
            public string Season;
            public string SoloRank;
            public string GuildRank;
        }

        [AUTOFILL]
        public TextMeshProUGUI TitleHeader;

        [AUTOFILL]
        public TextMeshProUGUI SoloRank;

        [AUTOFILL]
        public GameObject GuildGroup;

        [AUTOFILL]
        public TextMeshProUGUI GuildRank;

        public void SetConfig(Config config)
        {
            // A null or empty season leaves the header text unchanged; otherwise the season fills
            // the first placeholder of the localized format.
            if (!string.IsNullOrEmpty(config.Season))
            {
                TitleHeader.text = string.Format(LocalizationManager.Instance.Localize("ID_17_9_2_HEADER"), config.Season);
            }

            // A null or empty guild rank hides the whole guild group; otherwise the group is shown
            // with the rank.
            if (!string.IsNullOrEmpty(config.GuildRank))
            {
                GuildGroup.SetActive(true);
                GuildRank.text = config.GuildRank;
            }
            else
            {
                GuildGroup.SetActive(false);
            }

            // The solo rank is written every time, even when it is null or empty.
            SoloRank.text = config.SoloRank;
        }

        public void ClaimPvpSeasonRewards()
        {
            // Nothing happens when no claim action is set, which includes every call after the
            // first, since the action is cleared below.
            if (_claimAction != null)
            {
                if (ClaimParticle != null)
                {
                    AudioManager.Instance.PlayFromAudioBank("ui_fx_progress_bar_end");
                    ClaimParticle.PlayParticle(0);
                }

                if (ClaimButton != null)
                {
                    ClaimButton.SetState(ButtonState.DISABLED);
                }

                WindowsManager.ShowThrobber("invisible_throbber", true);

                _claimAction(_gift, () =>
                {
                    StartCoroutine(CloseRoutine());
                });

                // Cleared right after invoking, so further clicks while the claim is still pending
                // cannot claim again.
                _claimAction = null;
            }
        }

        private System.Collections.IEnumerator CloseRoutine()
        {
            // The throbber stays up for one second after the claim completes, then the window
            // closes.
            yield return new WaitForSeconds(1f);
            WindowsManager.HideThrobber("invisible_throbber", true);
            Close();
        }
    }
}
