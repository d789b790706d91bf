using System.Collections.Generic;
using Cyletix.JSON;

namespace Cyletix.UnityNxSignal
{
    /// <summary>
    /// Treats two packs as the same message when they carry the same "event_id", so an event read
    /// again from disk or queued again after a failed send is held only once.
    /// </summary>
    class MessageEqualityComparer : IEqualityComparer<JSONObject>
    {
        public bool Equals(JSONObject x, JSONObject y)
        {
            if (ReferenceEquals(x, y))
                return true;
            if (x == null || y == null || !x.has("event_id") || !y.has("event_id"))
                return false;
            return x.getString("event_id") == y.getString("event_id");
        }

        public int GetHashCode(JSONObject obj)
        {
            return obj.has("event_id") ? obj.getString("event_id").GetHashCode() : obj.GetHashCode();
        }
    }
}
