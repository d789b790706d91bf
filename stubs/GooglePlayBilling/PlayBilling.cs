// Stand-in for the device's Google Play billing as the game's Android activity offers it to C# (UnityPlayer.currentActivity:
// IsBillingAvailable, QueryProducts, PurchaseProduct, ConsumeProduct; answers come back by UnitySendMessage to the object named
// in the call). There is no store here: billing is unavailable, so nothing is priced and nothing is bought. Only a test's own
// call to SetBillingAvailableForTest makes billing report available, and even then no payment is ever made: a purchase is
// answered "not made" and no receipt exists.
using System;
using UnityEngine;
using UnityEngine.StandIn;

namespace GooglePlayBilling
{
    public static class PlayBilling
    {
        public const string PurchaseNotMade = "BILLING_PURCHASE_NOT_MADE";
        public const string BillingUnavailable = "BILLING_UNAVAILABLE";

        static volatile bool s_Available;

        /// <summary>For tests only: billing reports available (the store is reachable); purchases still are not paid.</summary>
        public static void SetBillingAvailableForTest(bool available) => s_Available = available;

        /// <summary>Answers the activity's billing methods; false for any other call.</summary>
        internal static bool TryCall(string className, string method, object[] args, out object result)
        {
            result = null;
            if (className != "currentActivity")
                return false;
            switch (method)
            {
                case "IsBillingAvailable":
                    result = s_Available;
                    return true;
                case "QueryProducts":
                    // No product is known to a store that is not here, and the player owns none.
                    Answer(args, "OnProductsQueried", "{\"products\":[],\"owned\":[]}");
                    return true;
                case "PurchaseProduct":
                    Answer(args, "OnPurchaseFailed", s_Available ? PurchaseNotMade : BillingUnavailable);
                    return true;
                case "ConsumeProduct":
                    return true;
            }
            return false;
        }

        // UnitySendMessage: delivered on the main thread at the next frame.
        static void Answer(object[] args, string method, string message)
        {
            string receiver = args != null && args.Length > 0 ? args[0] as string : null;
            if (string.IsNullOrEmpty(receiver))
                return;
            Player.Post(() => GameObject.Find(receiver)?.SendMessage(method, message, SendMessageOptions.DontRequireReceiver));
        }
    }
}
