// Stand-in for the Adjust SDK (com.adjust.sdk; AdjustEnvironment is the game's own enum): inert, keeps the config and tracked events, logs at Debug level.
using System;
using System.Collections.Generic;

namespace com.adjust.sdk
{
    public enum AdjustLogLevel { Debug = 2, Assert = 6 }

    public class AdjustAttribution { }

    public class AdjustConfig
    {
        /// <summary>environment is the game's own com.adjust.sdk.AdjustEnvironment (declared in the game, which this library cannot reference).</summary>
        public AdjustConfig(string appToken, Enum environment)
        {
            AppToken = appToken;
            Environment = environment;
        }

        public string AppToken { get; }
        public Enum Environment { get; }
        public AdjustLogLevel LogLevel { get; private set; } = AdjustLogLevel.Debug;
        public double DelayStart { get; private set; }
        public Action<AdjustAttribution> AttributionChanged { get; private set; }

        public void setLogLevel(AdjustLogLevel logLevel) => LogLevel = logLevel;
        public void setDelayStart(double seconds) => DelayStart = seconds;

        /// <summary>Kept; no attribution ever arrives (there is no Adjust backend), so it is not called.</summary>
        public void setAttributionChangedDelegate(Action<AdjustAttribution> callback, string sceneName = "Adjust") => AttributionChanged = callback;
    }

    public class AdjustEvent
    {
        public AdjustEvent(string eventToken) { EventToken = eventToken; }

        public string EventToken { get; }
        public double? Revenue { get; private set; }
        public string Currency { get; private set; }
        public Dictionary<string, string> CallbackParameters { get; } = new Dictionary<string, string>();

        public void addCallbackParameter(string key, string value) => CallbackParameters[key] = value;

        public void setRevenue(double amount, string currency)
        {
            Revenue = amount;
            Currency = currency;
        }
    }

    public static class Adjust
    {
        public static AdjustConfig Config { get; private set; }
        public static List<AdjustEvent> TrackedEvents { get; } = new List<AdjustEvent>();

        public static void start(AdjustConfig config)
        {
            Config = config;
            Log("started (" + config.Environment + ")");
        }

        public static void trackEvent(AdjustEvent adjustEvent)
        {
            TrackedEvents.Add(adjustEvent);
            Log("event " + adjustEvent.EventToken + (adjustEvent.Revenue.HasValue ? " revenue " + adjustEvent.Revenue + " " + adjustEvent.Currency : ""));
        }

        static void Log(string text)
        {
            if (Config == null || Config.LogLevel <= AdjustLogLevel.Debug)
                UnityEngine.Debug.Log("[Adjust] " + text);
        }
    }
}
