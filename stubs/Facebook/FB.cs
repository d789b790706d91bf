// Stand-in for the Facebook SDK (Facebook.Unity): never initialised, never logged in; app events are dropped.
using System.Collections.Generic;

namespace Facebook.Unity
{
    public static class FB
    {
        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn { get; private set; }

        public static void LogOut() => IsLoggedIn = false;
        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null) { }
        public static void LogPurchase(double logPurchase, string currency = null, Dictionary<string, object> parameters = null) { }
    }
}
