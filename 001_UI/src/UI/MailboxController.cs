/*
 * Lists the player's gifts in a scroll view and handles claiming them. Awake registers the
 * controller as the scroll view's delegate and calls Refresh, which fetches the gift list behind a
 * throbber and toggles the empty-mailbox object. Each row receives ClaimMessage, which claims
 * through the gift service and removes the gift from the local list. When that leaves the list
 * empty, it refetches before updating the view and calling the row's completion callback.
 */
using System;
using static BELNEZA.AssetManager;
using System.Collections.Generic;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using System.Linq;
using BELNEZA.Events;
using BELNEZA.Keystone.UI;
using UnityEngine;

namespace UI
{
    public class MailboxController : WindowController, IScrollViewDelegate
    {
        public ScrollView ScrollView;
        public GameObject NoMailObject;

        /// <summary>
        /// Null until the first successful fetch; CellCount treats null as zero rows.
        /// </summary>
        List<Gift> _gifts;
       
        #region overrides

        protected override void Awake()
        {
            base.Awake();
            ScrollView.Delegate = this;
            Refresh();
        }

        public override void Refresh()
        {
            base.Refresh();

            WindowsManager.ShowThrobber("default_throbber", true);
            ClientManager.Instance.GiftService.GetGifts((ResponseError err, List<Gift> gifts) =>
            {
                WindowsManager.HideThrobber("default_throbber", true);

                // On error the throbber is hidden, but the list, the view and the empty-mailbox
                // object keep their previous state.
                if (err != null)
                {
                    Debug.LogError("Error getting gifts");
                    return;
                }

                _gifts = gifts;
                ScrollView.SetDirty();
                NoMailObject.SetActive(_gifts.Count <= 0);
            });
        }
        #endregion

        #region ui events

        public void OpenDailyMessage()
        {
            WindowsManager.Instance.OpenWindow("UI/9.0_Store/22.1_MessageOfTheDay", UILayer.POPUP);
        }

        /// <summary>
        /// The daily login window opens only after CheckDailyRewards succeeds; on error only the
        /// throbber is hidden.
        /// </summary>
        public void OpenDailyLogin()
        {
            WindowsManager.ShowThrobber("default_throbber", true);
            ClientManager.Instance.UserService.CheckDailyRewards((ResponseError err, User user) =>
            {
                WindowsManager.HideThrobber("default_throbber", true);
                if (err == null)
                {
                    var win = WindowsManager.Instance.OpenWindow("UI/24.0_DailyLogin/24_DailyLogin", UILayer.POPUP);
                    var dailyLoginController = win.GetComponent<DailyLoginController>();
                    if (dailyLoginController != null)
                    {
                        dailyLoginController.Init(false);
                    }
                }
            });
        }
        #endregion

        #region events
        private void ClaimMessage(Gift gift, Action onClaimed)
        {
            WindowsManager.ShowThrobber("default_throbber", true);

            ClientManager.Instance.GiftService.ClaimGift(gift, (ResponseError err, ClaimGiftResponse res) =>
            {
                // A failed claim hides the throbber and returns without calling onClaimed. The
                // window that asked for the claim therefore stays open, and the gift stays listed.
                if (err != null)
                {
                    WindowsManager.HideThrobber("default_throbber", true);
                    return;
                }

                if (gift.Items != null)
                {
                    // LINQ Cast throws if any item is not an IConsumable.
                    var consumables = gift.Items.Cast<IConsumable>().ToList();
                    FXUIHelper.PlayTopBarFlyFX(consumables);
                }

                // Removes by reference, so gift must be the same object the list holds, as it is
                // when it reached the row through SetCell.
                _gifts.Remove(gift);
                // Shared final step for both paths below: it hides the throbber, runs the caller's
                // callback, then updates the empty state and the rows.
                Action updateAction = () =>
                {
                    WindowsManager.HideThrobber("default_throbber", true);

                    if (onClaimed != null)
                    {
                        onClaimed();
                    }

                    NoMailObject.SetActive(_gifts.Count <= 0);

                    ScrollView.SetDirty();
                };

                // An emptied local list triggers a refetch, so gifts that arrived in the meantime
                // can appear. If that fetch fails, the emptied list is kept.
                if (_gifts.Count > 0)
                {
                    updateAction();
                }
                else
                {
                    ClientManager.Instance.GiftService.GetGifts((ResponseError getError, List<Gift> gifts) =>
                    {
                        if (getError == null)
                        {
                            _gifts = gifts;
                        }
                        updateAction();
                    });
                }
            });
        }
        #endregion

        #region scrollview delegate
        public int CellCount()
        {
            if (_gifts == null)
            {
                return 0;
            }

            return _gifts.Count;
        }

        public string GetCellPath(int index)
        {
            return "UI/10.0_Mailbox/MailboxWidget";
        }
        public void SetCell(int index, ScrollViewCell cell)
        {
            var mailboxCell = cell.GetComponent<MailboxWidgetController>();
            if (mailboxCell != null)
            {
                // Every row gets ClaimMessage as its claim action, so claims from letters and from
                // result windows all end here.
                mailboxCell.Init(_gifts[index], ClaimMessage);
            }
        }

        #endregion
    }
}
