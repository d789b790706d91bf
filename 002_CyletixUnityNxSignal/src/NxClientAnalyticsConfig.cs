/*
 * Holds the client analytics settings read once from a JSON object: per-environment API and config
 * server URL maps plus logging, id and config version values. The first JSONException stops the
 * reading, records its text in configErrors, and keeps only the keys added before it; isValid
 * reports whether that happened. The getters index dictionaries directly, so a missing key or
 * environment throws KeyNotFoundException.
 */
using System.Collections.Generic;
using Cyletix.JSON;

namespace Cyletix.UnityNxSignal
{
    public class NxClientAnalyticsConfig
    {
        private Dictionary<string, object> config;
        private List<string> configErrors;

        private HashSet<string> triggerEvents;
        private Dictionary<string, object> apiServerURLs;
        private Dictionary<string, object> configServerURLs;

        public NxClientAnalyticsConfig(JSONObject clientConfig)
        {
            config = new Dictionary<string, object>();
            configErrors = new List<string>();
            try
            {
                this.apiServerURLs = NxUtils.convertJSONObjectToMap(clientConfig.getJSONObject(JsonKeys.ANALYTICS_API_SERVER_URL));
                this.configServerURLs = NxUtils.convertJSONObjectToMap(clientConfig.getJSONObject(JsonKeys.ANALYTICS_CONFIG_SERVER_URL));
                this.config.Add(JsonKeys.ANALYTICS_CONFIG_SERVER_URL, this.configServerURLs);
                this.config.Add(JsonKeys.ANALYTICS_API_SERVER_URL, this.apiServerURLs);
                this.config.Add(JsonKeys.LOGGING_MAX_LOG_SIZE, clientConfig.getInt(JsonKeys.LOGGING_MAX_LOG_SIZE));
                this.config.Add(JsonKeys.LOGGING_REMOTE_LOGGING, clientConfig.getBool(JsonKeys.LOGGING_REMOTE_LOGGING));
                this.config.Add(JsonKeys.ANALYTICS_PARTNER_ID, clientConfig.getString(JsonKeys.ANALYTICS_PARTNER_ID));
                this.config.Add(JsonKeys.ANALYTICS_APP_ID, clientConfig.getString(JsonKeys.ANALYTICS_APP_ID));
                // The config_version field is stored under COMMON_PARAMETER_SDK_VERSION_CONFIG,
                // the key NxSDKGeneratedValues reads it back by.
                this.config.Add(JsonKeys.COMMON_PARAMETER_SDK_VERSION_CONFIG, clientConfig.getString("config_version"));

            }
            catch (JSONException e)
            {
                configErrors.Add(e.ToString());
            }
        }

        public bool isValid()
        {
            return this.configErrors.Count == 0;
        }

        public object getConfigValue(string key)
        {
            return this.config[key];
        }

        public string getApiUrl(string env)
        {
            // Callers append endpoint paths such as api/raw directly to this value, so a stored
            // URL must end with its own separator.
            return this.apiServerURLs[env].ToString();
        }

        public string getConfigServerURLs(string env)
        {

            return this.configServerURLs[env].ToString();
        }




    }
}
