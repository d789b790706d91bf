// Stand-in for the Tapjoy SDK (TapjoyUnity): never connects and has no offer-wall content; no callback fires.
using System;

namespace TapjoyUnity
{
    public static class Tapjoy
    {
        public static event Action OnConnectSuccess;
        public static event Action OnConnectFailure;
        public static event Action<string, int> OnGetCurrencyBalanceResponse;
        public static event Action<string> OnGetCurrencyBalanceResponseFailure;
    }

    public class TJPlacement
    {
        public static event Action<TJPlacement> OnContentReady;
        public static event Action<TJPlacement> OnContentDismiss;
        public static event Action<TJPlacement, string> OnRequestFailure;

        TJPlacement(string name) { Name = name; }

        public string Name { get; }
        public bool Requested { get; private set; }

        public static TJPlacement CreatePlacement(string name) => new TJPlacement(name);

        public void RequestContent() => Requested = true;
        /// <summary>
        /// Always false, and RequestContent fires no OnContentReady, unlike Tapjoy once content has
        /// loaded.
        /// </summary>
        public bool IsContentReady() => false;
        public void ShowContent() { }
    }
}
