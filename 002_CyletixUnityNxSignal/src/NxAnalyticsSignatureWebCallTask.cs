/*
 * Requests a signature from the api/create_sig endpoint by posting _data, a string-keyed
 * dictionary, as JSON. The reply goes to one of three callbacks. OnFailWithResponse runs when the
 * status description lacks OK. OnSuccessWithSignature receives the sig string when the body
 * reports success, and OnFail runs otherwise or on any exception.
 */
using System;
using System.Net;
using System.Collections.Generic;
using Cyletix.JSON;

namespace Cyletix.UnityNxSignal
{
    class NxAnalyticsSignatureWebCallTask : WebCallTask
    {

        /// <summary>
        /// Callers must assign both delegate fields before Run; invoking an unassigned one throws
        /// inside the try and ends in OnFail.
        /// </summary>
        public delegate void successwithsignature(System.Object data, String signature);
        public delegate void failwithresponse(System.Object data, HttpWebResponse response);

        public NxAnalyticsSignatureWebCallTask.successwithsignature OnSuccessWithSignature;
        public NxAnalyticsSignatureWebCallTask.failwithresponse OnFailWithResponse;
        static string SIGNATURE_PATH_URL = "api/create_sig";

        public NxAnalyticsSignatureWebCallTask(object data, NxClientAnalyticsConfig conf) : base(data, conf)
        {
            SERVER_URL = conf.getApiUrl(NxAnalytics.Instance.ENVIRONMENT) + SIGNATURE_PATH_URL;
        }

        public override void Run()
        {
            try
            {
                Dictionary<string, object> requestPack = _data as Dictionary<string, object>;
                JSONObject requestBodyJsonObf = new JSONObject(requestPack);

                WebResponse response = null;
                string respData = this.PostData(requestBodyJsonObf.convertToString(), out response);
                // Status is judged by its description text, so a reply described as "OK" counts as
                // accepted.
                if (!((HttpWebResponse)response).StatusDescription.Contains("OK"))
                {
                    OnFailWithResponse(this._data, (HttpWebResponse)response);
                }
                else
                {
                    JSONObject signatureRequestResponse = new JSONObject(respData);
                    bool response_success = false;
                    // Both key spellings are accepted; if neither is present, response_success
                    // stays false and the task fails.
                    if (signatureRequestResponse.ContainsKey("success"))
                    {
                        response_success = signatureRequestResponse.getBool("success");
                    }
                    else if (signatureRequestResponse.ContainsKey("Success"))
                    {
                        response_success = signatureRequestResponse.getBool("Success");
                    }

                    if (response_success)
                    {
                        OnSuccessWithSignature(this._data, signatureRequestResponse.getString("sig"));
                    }
                    else
                    {
                        OnFail(this._data);
                    }
                }
            }
            catch (Exception)
            {
                // The exception is discarded; only the original request data reaches OnFail.
                OnFail(this._data);
            }
        }
    }
}
