/*
 * Answers whether telemetry is on, from a string-keyed table where one id can own several rows,
 * each optionally naming an event id.
 */
using System;
using Newtonsoft.Json;

namespace BELNEZA.Client.Gamedata
{
    public class TelemetryWrapper : BaseGameData<TelemetryData, string>
    {
        /// <summary>
        /// A null lookup means off; with e_id null any result, even empty, means on; otherwise a
        /// row with a null event_id matches every event, else event_id must equal e_id.
        /// </summary>
        public bool GetEnabled(string id, string e_id = null)
        {
            var telemetryItems = FindMultipleByPK(id);
            if (telemetryItems == null) {
                return false;
            }
            if (e_id == null) {
                return true;
            }

            foreach(var item in telemetryItems) {
                if (item.event_id == null) {
                    return true;
                }
                if (e_id.Equals(item.event_id)) {
                    return true;
                }
            }

            return false;
        }
    }

    public class TelemetryData
    {
        /// <summary>
        /// Event ID
        /// </summary>
        [JsonProperty("id")]
        public string ID;

        [JsonProperty("e_id")]
        public string event_id;
    }
}
