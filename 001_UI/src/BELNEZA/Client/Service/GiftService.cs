/*
 * Fetches and claims gifts. Fetching also keeps the MAIL notifications in step with the gift list.
 * Claiming applies the gift's items to the client and clears that gift's notification once the
 * server accepts the claim.
 */
using System;
using System.Collections.Generic;
using BELNEZA.Client.Model;
using BELNEZA.Events;

namespace BELNEZA.Client.Service
{
    public class GiftService {
        public GiftService() {

        }

        public void GetGifts(Action<ResponseError, List<Gift>> callback)
        {
            ClientManager.Instance.Client
                .At("/gifts")
                .Get<OZResponseWrapper<List<Gift>>>(
                (ResponseError err, OZResponseWrapper<List<Gift>> res) =>
                {
                    if (err != null)
                    {
                        callback(err, null);
                        return;
                    }

                    // Process notifications (new items, old, removed, etc)
                    if (res != null && res.result != null)
                    {
                        // Gifts that already have a MAIL notification are skipped, so repeated
                        // fetches add no duplicates. An empty list clears every MAIL notification,
                        // while a non-empty list never removes notifications for gifts no longer
                        // listed.
                        if (res.result.Count > 0)
                        {
                            for (int i = 0; i < res.result.Count; i++)
                            {
                                if (NotificationsManager.Instance.GetNotificationForID(NotificationType.MAIL, res.result[i].UID) == null)
                                    NotificationsManager.Instance.StoreNewNotification(NotificationType.MAIL, res.result[i].UID, true);
                            }
                        }
                        else
                            NotificationsManager.Instance.RemoveAllNotifications(NotificationType.MAIL);
                    }

                    callback(null, res.result);
                });
        }

        public void ClaimGift(Gift gift, Action<ResponseError, ClaimGiftResponse> callback)
        {
            Dictionary<string, object> body = new Dictionary<string, object>();

            // With a null gift the body is posted empty, and nothing is applied locally after
            // success.
            if (gift != null)
                body["gift_uid"] = gift.UID;

            ClientManager.Instance.Client
                .At("/gifts/claim")
                .Body(body)
                .Post<OZResponseWrapper<ClaimGiftResponse>>(
                (ResponseError err, OZResponseWrapper<ClaimGiftResponse> res) =>
                {
                    if (err != null)
                    {
                        callback(err, null);
                        return;
                    }

                    if (gift != null)
                    {
                        // Items are copied one by one because a List<T> does not convert to a list
                        // of an interface type, even when every element implements it.
                        List<Gamedata.IConsumable> _item_list = new List<Gamedata.IConsumable>();
                        for (int i = 0; i < gift.Items.Count; i++)
                        {
                            _item_list.Add(gift.Items[i]);
                        }

                        // The items are applied with the "gift_claim" tag before this gift's
                        // notification is removed.
                        Consumables.UpdateClientWithDrops(_item_list, "gift_claim");
                        NotificationsManager.Instance.RemoveNotification(NotificationType.MAIL, gift.UID);
                    }

                    callback(null, res.result);
                });
        }
    }
}
