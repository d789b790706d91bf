using System;
using System.Collections.Generic;
using BELNEZA.Client.Model;

namespace BELNEZA.Client.Service
{
    /// <summary>
    /// The user's settings kept on the server: sound options, completed tutorial steps and the
    /// rate-the-app prompt.
    /// </summary>
    public class UserSettingsService
    {
        public UserSettingsService()
        {

        }

        public void GetSettings(Action<ResponseError, UserSettings> callback)
        {
            ClientManager.Instance.Client.At("/user/settings").Get<OZResponseWrapper<UserSettings>>((err, res) =>
            {
                SettingsCallback(err, res, callback);
            });
        }

        /// <summary>
        /// Adds the tutorial step ids to the completed ones; the answer holds the merged list.
        /// </summary>
        public void BatchUpdateFTE(List<string> fteIds, Action<ResponseError, UserSettings> callback)
        {
            Dictionary<string, object> body = new Dictionary<string, object>();
            body["fte"] = fteIds;
            ClientManager.Instance.Client.At("/user/settings/fte").Body(body).Post<OZResponseWrapper<UserSettings>>((err, res) =>
            {
                SettingsCallback(err, res, callback);
            });
        }

        /// <summary>
        /// Stores the sound options in the background; the settings held locally are already the
        /// new ones.
        /// </summary>
        public void SaveOptions(UserSettings settings)
        {
            if (settings == null || settings.Options == null)
            {
                return;
            }
            Dictionary<string, object> body = new Dictionary<string, object>();
            body["options"] = settings.Options;
            ClientManager.Instance.Client.At("/user/settings/options").Background().Body(body).Post<OZResponseWrapper<UserSettings>>((err, res) => { });
        }

        /// <summary>
        /// Marks the rate-the-app prompt done, locally at once and then on the server.
        /// </summary>
        public void CompleteRateMyApp(UserSettings settings)
        {
            if (settings != null)
            {
                settings.RateMyAppComplete = true;
            }
            Dictionary<string, object> body = new Dictionary<string, object>();
            body["rate"] = true;
            ClientManager.Instance.Client.At("/user/settings/rate").Background().Body(body).Post<OZResponseWrapper<UserSettings>>((err, res) => { });
        }

        private void SettingsCallback(ResponseError err, OZResponseWrapper<UserSettings> res, Action<ResponseError, UserSettings> callback)
        {
            if (err != null)
            {
                callback(err, null);
                return;
            }
            callback(null, res.result);
        }
    }
}
