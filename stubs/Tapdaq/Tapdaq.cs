// Stand-in for the Tapdaq ads SDK: no ad network here, so no rewarded video is ever ready and no reward is ever granted; no callback fires.
using System;

namespace Tapdaq
{
    public class TDAdError
    {
        public string message;
        public override string ToString() => message;
    }

    public class TDAdEvent
    {
        public string adType;
        public string tag;
    }

    public class TDVideoReward
    {
        public string Tag;
        public string RewardName;
        public int RewardAmount;
        public bool RewardValid;
        public string RewardJson;
    }

    public static class TDCallbacks
    {
        public static event Action TapdaqConfigLoaded;
        public static event Action<TDAdError> TapdaqConfigFailedToLoad;
        public static event Action<TDAdEvent> AdAvailable;
        public static event Action<TDAdEvent> AdNotAvailable;
        public static event Action<TDAdEvent> AdWillDisplay;
        public static event Action<TDAdEvent> AdDidDisplay;
        public static event Action<TDVideoReward> RewardVideoValidated;
    }

    public static class AdManager
    {
        public static bool Initialised { get; private set; }

        public static void Init() => Initialised = true;
        public static void OnApplicationPause(bool paused) { }
        public static void LoadRewardedVideo(string tag) { }
        /// <summary>
        /// Always false, and LoadRewardedVideo fires no AdAvailable, unlike Tapdaq, where a loaded
        /// rewarded video reports ready.
        /// </summary>
        public static bool IsRewardedVideoReady(string tag) => false;
        public static void ShowRewardVideo(string tag, string hashedUserId) { }
    }
}
