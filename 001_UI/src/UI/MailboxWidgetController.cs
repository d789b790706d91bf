/*
 * Renders one mailbox row for a gift and opens the matching detail window when tapped. Init
 * replaces the subject and sender of rainbow road and PvP season gifts with localized text. It
 * also picks a gift or letter icon depending on whether items are attached, and reads the new
 * badge from the notifications manager. OnOpenMessage chooses a results window, a season rewards
 * window or a plain letter, and each path eventually passes the gift to the claim action given to
 * Init. It then clears the new badge.
 */
using System;
using static BELNEZA.AssetManager;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Events;
using BELNEZA.Keystone.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class MailboxWidgetController : ScrollViewCell {

        public TextMeshProUGUI SubjectLabel;
        public TextMeshProUGUI DateLabel;
        public TextMeshProUGUI FromLabel;
        public Image MailIcon;
        public GameObject NewBadge;

        /// <summary>
        /// Gift and claim action set by Init; OnOpenMessage relies on both, so it must not run
        /// before Init.
        /// </summary>
        Gift _gift;
        Action<Gift, Action> _claimAction;

        #region init
        public void Init(Gift gift, Action<Gift, Action> claimAction)
        {
            _gift = gift;
            _claimAction = claimAction;

            if (_gift.IsRainbowRoadGift())
            {
                // Writes into the Gift object itself, so anything else that reads this gift later
                // sees the replaced subject and sender.
                _gift.Subject = LocalizationManager.Instance.Localize("ID_23_9_EVENTCOMPLETE_HEADER");
                _gift.From = LocalizationManager.Instance.Localize("ID_9_PRISMKEEPER_NAME");
            } else if (_gift.IsPvpSeasonGift())
            {
                // A positive season number is formatted into the header. A missing payload or a
                // season of 0 falls back to another localized subject.
                if (_gift.Payload != null && _gift.Payload.PvpSeason > 0)
                {
                    _gift.Subject = string.Format(LocalizationManager.Instance.Localize("ID_17_9_2_HEADER"), _gift.Payload.PvpSeason);
                } else
                {
                    _gift.Subject = LocalizationManager.Instance.Localize("ID_3_1_QUEST_COMPLETE");
                }

                _gift.From = LocalizationManager.Instance.Localize("ID_CHARACTER_JINJUR");
            }

    		SubjectLabel.text = _gift.Subject;
    		FromLabel.text = LocalizationManager.Instance.Localize("ID_10_MAIL_FROM") + " " + _gift.From;
            DateLabel.text = _gift.FormattedTimestamp();

            // The starting value is replaced in both branches below.
            Sprite mailSprite = MailIcon.sprite;
            if (_gift.Items != null && _gift.Items.Count > 0)
            {
                mailSprite = UIManager.LoadSprite("UI/CommonIcons/Quests/icon_quests_gift", false, AssetStorage.TEMPORARY);
            }
            else
            {
                mailSprite = UIManager.LoadSprite("UI/CommonIcons/Quests/icon_quests_mail", false, AssetStorage.TEMPORARY);
            }
            MailIcon.sprite = mailSprite;

            // A null result leaves the badge as it was. Otherwise the returned object is unboxed
            // to bool, which throws if it holds any other type.
            var result = NotificationsManager.Instance.GetNotificationForID(NotificationType.MAIL, _gift.UID);
            if (result != null)
            {
                bool showNewBadge = (bool)result;
                NewBadge.SetActive(showNewBadge);
            }
        }
        #endregion

        #region ui events
        public void OnOpenMessage()
        {
            if (_gift.IsRainbowRoadGift())
            {
                // Ranks stay as -- unless the payload has a positive rank: UserRank 0 shows --,
                // and UserRank 12 shows 12.
                string userRank = "--";
                string guildRank = "--";

                if (_gift.Payload != null)
                {
                    if (_gift.Payload.UserRank > 0)
                    {
                        userRank = _gift.Payload.UserRank.ToString();
                    }

                    if (_gift.Payload.GuildRank > 0)
                    {
                        guildRank = _gift.Payload.GuildRank.ToString();
                    }
                }
                if (_gift.Items != null)
                {
                    if (_gift.Items.Count == 1)
                    {
                        // One item means a solo result only. The results window's confirm starts
                        // the claim, and the claim's completion closes that window.
                        RainbowRoadLeaderboardResultsController.Config config = new RainbowRoadLeaderboardResultsController.Config();
                        config.SoloRank = userRank;
                        config.Rewards = _gift.Items[0].GetQuantity();

                        var newWindow = WindowsManager.Instance.OpenWindow("UI/23.0_RainbowRoad/23.5.2_LeaderboardResults", UILayer.POPUP);
                        var resultsController = newWindow.GetComponent<RainbowRoadLeaderboardResultsController>();
                        resultsController.Init(config, () =>
                        {
                            _claimAction(_gift, () =>
                            {
                                resultsController.Close();
                            });
                        });
                    }
                    else if (_gift.Items.Count == 2)
                    {
                        // Two items are read as the solo reward at index 0 and the guild reward at
                        // index 1. The solo window closes and the guild window opens in its place,
                        // and only the guild window's confirm claims.
                        RainbowRoadLeaderboardResultsController.Config config = new RainbowRoadLeaderboardResultsController.Config();
                        config.SoloRank = userRank;
                        config.Rewards = _gift.Items[0].GetQuantity();

                        RainbowRoadLeaderboardResultsController.Config guildConfig = new RainbowRoadLeaderboardResultsController.Config();
                        guildConfig.GuildRank = guildRank;
                        // The guild icon comes from the current user's stats, not from the gift
                        // payload.
                        guildConfig.GuildIcon = ClientManager.Instance.UserStat.GuildIcon;
                        guildConfig.Rewards = _gift.Items[1].GetQuantity();

                        var newWindow = WindowsManager.Instance.OpenWindow("UI/23.0_RainbowRoad/23.5.2_LeaderboardResults", UILayer.POPUP);
                        var soloResultController = newWindow.GetComponent<RainbowRoadLeaderboardResultsController>();
                        soloResultController.Init(config, () =>
                        {
                            soloResultController.Close();

                            var guildWindow = WindowsManager.Instance.OpenWindow("UI/23.0_RainbowRoad/23.5.2_LeaderboardResults", UILayer.POPUP);
                            var guildResultController = guildWindow.GetComponent<RainbowRoadLeaderboardResultsController>();
                            guildResultController.Init(guildConfig, () =>
                            {
                                _claimAction(_gift, () =>
                                {
                                    guildResultController.Close();
                                });
                            });
                        });
                    } else
                    {
                        // Any other item count claims straight away with an empty completion
                        // callback, so no window opens.
                        _claimAction(_gift, () =>
                        {
                        });
                    }
                } else
                {
                    // A null item list also claims immediately, without a window.
                    _claimAction(_gift, () =>
                    {
                    });
                }
            }
            else if (_gift.IsPvpSeasonGift())
            {
                // PvP season gifts open the season rewards window only when items and payload are
                // both present. That window receives the claim action unchanged and its own Init.
                if (_gift.Items != null && _gift.Items.Count > 0)
                {
                    if (_gift.Payload != null)
                    {
                        PVPSeasonResultsController.Config config = new PVPSeasonResultsController.Config();
                        // Season and ranks are set only when positive; otherwise the Config keeps
                        // its defaults.
                        if (_gift.Payload.PvpSeason > 0)
                        {
                            config.Season = _gift.Payload.PvpSeason.ToString();
                        }

                        if (_gift.Payload.UserRank > 0)
                        {
                            config.SoloRank = _gift.Payload.UserRank.ToString();
                        }

                        if (_gift.Payload.GuildRank > 0)
                        {
                            config.GuildRank = _gift.Payload.GuildRank.ToString();
                        }

                        var win = WindowsManager.Instance.OpenWindow("UI/10.0_Mailbox/10.4_SeasonRewardsMail", UILayer.POPUP);
                        var resultsWindow = win.GetComponent<PVPSeasonResultsController>();
                        resultsWindow.SetConfig(config);
                        resultsWindow.Init(_gift, _claimAction);
                    } else
                    {
                        _claimAction(_gift, () =>
                        {
                        });
                    }
                } else
                {
                    _claimAction(_gift, () => {

                    });
                }
            }
            else
            {
                GameObject win;
                // Plain gifts open the rewards letter when items are attached and the text-only
                // letter otherwise. Both are driven by LetterController, which closes once the
                // claim completes.
                if (_gift.Items != null && _gift.Items.Count > 0)
                {
                    win = WindowsManager.Instance.OpenWindow("UI/10.0_Mailbox/10.3_LetterWithRewards", UILayer.POPUP);

                }
                else
                {
                    win = WindowsManager.Instance.OpenWindow("UI/10.0_Mailbox/10.2_Letter", UILayer.POPUP);
                }

                // If the opened prefab lacks a LetterController, the window stays open with no
                // claim wiring.
                var letterController = win.GetComponent<LetterController>();
                if (letterController != null)
                {
                    letterController.Init(_gift, _claimAction);
                }
            }

            // Runs after every branch above, including immediate claims. It stores false under the
            // gift's UID so that Init hides the badge the next time this gift is shown.
            if (NewBadge.activeSelf)
            {
                NewBadge.SetActive(false);
                NotificationsManager.Instance.StoreNewNotification(NotificationType.MAIL, _gift.UID, false);
            }
        }
        #endregion
    }
}
