/*
 * Sends a batch of stored analytics events to the server's api/raw endpoint in one JSON POST. Run
 * expects _data to be an ArrayList of JSONObjects, each holding a payload object. It stamps every
 * payload with NxAnalytics.sig, wraps the array with app id, environment and payload version, and
 * posts it through PostData. The whole batch goes to OnSuccess or OnFail as one unit, and any
 * exception, including an element that is not a JSONObject, also ends in OnFail.
 */
using System;
using System.Net;
using System.Collections;
using Cyletix.JSON;

namespace Cyletix.UnityNxSignal
{
    class NxAnalyticsPayloadWebCallTask : WebCallTask
    {
        /// <summary>
        /// Sent in every request body under the nxv key.
        /// </summary>
        public const int NX_PAYLOAD_VERSION = 1;

        public NxAnalyticsPayloadWebCallTask(object data, NxClientAnalyticsConfig conf) : base(data, conf)
        {
            // The URL is fixed at construction from the environment current at that moment, not
            // when Run executes.
            SERVER_URL = conf.getApiUrl(NxAnalytics.Instance.ENVIRONMENT) + "api/raw";
        }

        public override void Run()
        {
            try
            {
                ArrayList pack = _data as ArrayList;
                string environment = NxAnalytics.Instance.ENVIRONMENT;
                string partner_id = (string)_conf.getConfigValue(JsonKeys.ANALYTICS_APP_ID);

                JSONArray sendjsonarr = new JSONArray();
                foreach (JSONObject jsondata in pack)
                {
                    JSONObject payload = jsondata.getJSONObject("payload");
                    payload.put("sig", NxAnalytics.sig);
                    sendjsonarr.addValue(payload);
                }

                WebResponse response = null;
                JSONObject httpData = new JSONObject();
                // Despite the variable name, nxa carries the ANALYTICS_APP_ID value.
                httpData.put("nxa", partner_id);
                httpData.put("nxenv", environment);
                httpData.put("e", sendjsonarr);
                httpData.put("nxv", NX_PAYLOAD_VERSION);
                string respData = this.PostData(httpData.convertToString(), out response);

                if (!((HttpWebResponse)response).StatusDescription.Contains("OK"))
                {
                    NxLogger.Instance.LogError("Failed to send Requs to: " + SERVER_URL + " payload: " + httpData.convertToString() + " Response:" + response.ToString());
                    OnFail(this._data);
                }
                else
                {
                    OnSuccess(this._data);
                }

            }
            catch (Exception e)
            {
                NxLogger.Instance.LogError("Failed to send Requs to: " + SERVER_URL + " exception: " + e.Message);
                OnFail(this._data);
            }

        }
    }
}
