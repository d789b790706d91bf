/*
 * Writes an event's payload to ANALYTICS_PATH/<event_id>.json, replacing any existing file of that
 * name, then passes the same pack to OnSuccess; a failing write throws out of Run instead.
 */
using System.IO;

namespace Cyletix.UnityNxSignal
{
    class NxAnalyticsSaveTask : INxAnalyticsTask
    {
        public NxAnalyticsSaveTask(object data) : base(data)
        {

        }

        public override void Run()
        {
            Cyletix.JSON.JSONObject pack = _data as Cyletix.JSON.JSONObject;

            string event_id = pack.getString("event_id");
            Cyletix.JSON.JSONObject eventData = pack.getJSONObject("payload");

            string filePath = NxAnalytics.Instance.ANALYTICS_PATH + Path.DirectorySeparatorChar + event_id + ".json";

            File.WriteAllText(filePath, eventData.convertToString());
            OnSuccess(this._data);
        }
    }
}
