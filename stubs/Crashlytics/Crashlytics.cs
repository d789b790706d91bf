// Stand-in for Fabric Crashlytics (Fabric.Crashlytics): inert, keeps the keys and user id and logs what would be reported.
using System.Collections.Generic;

namespace Fabric.Crashlytics
{
    public static class Crashlytics
    {
        public static Dictionary<string, string> Keys { get; } = new Dictionary<string, string>();
        public static string UserIdentifier { get; private set; }

        public static void SetKeyValue(string key, string value)
        {
            Keys[key] = value;
            UnityEngine.Debug.Log("[Crashlytics] " + key + " = " + value);
        }

        public static void SetUserIdentifier(string identifier)
        {
            UserIdentifier = identifier;
            UnityEngine.Debug.Log("[Crashlytics] user " + identifier);
        }

        public static void RecordCustomException(string name, string reason, string stackTrace) =>
            UnityEngine.Debug.Log("[Crashlytics] exception " + name + ": " + reason);
    }
}
