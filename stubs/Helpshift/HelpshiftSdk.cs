// Stand-in for the Helpshift SDK: inert, keeps its state and logs; no FAQ or conversation screen opens.
using System.Collections.Generic;

namespace Helpshift
{
    public class HelpshiftSdk
    {
        static readonly HelpshiftSdk Instance = new HelpshiftSdk();

        public bool Installed { get; private set; }
        public string UserIdentifier { get; private set; }

        public static HelpshiftSdk getInstance() => Instance;

        public void install() => Installed = true;
        public void setUserIdentifier(string identifier) => UserIdentifier = identifier;
        public void showFAQs(Dictionary<string, object> config) => UnityEngine.Debug.Log("[Helpshift] showFAQs (no screen here)");
        public void showConversation(Dictionary<string, object> config) => UnityEngine.Debug.Log("[Helpshift] showConversation (no screen here)");
    }
}
