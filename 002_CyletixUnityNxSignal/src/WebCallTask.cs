/*
 * Base for tasks that call the analytics server over HTTP. Subclasses set SERVER_URL and call
 * either PostData or GetData. PostData sends a JSON body and blocks its thread until the
 * asynchronous request finishes, while GetData sends a synchronous GET with query parameters. Both
 * install a process-wide certificate check that accepts a server certificate only when there are
 * no SSL policy errors. Both also log and call OnFail on failure while still returning a string to
 * the caller.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Threading;

namespace Cyletix.UnityNxSignal
{
    abstract class WebCallTask : INxAnalyticsTask
    {

        protected NxClientAnalyticsConfig _conf;
        /// <summary>
        /// Empty until a subclass constructor sets it; each request goes to whatever this holds
        /// when the request is made.
        /// </summary>
        protected string SERVER_URL = string.Empty;
        public WebCallTask(object data, NxClientAnalyticsConfig conf) : base(data)
        {
            _conf = conf;
        }

        /// <summary>
        /// Returns the response body, or on failure an error body or empty string, and hands out
        /// the WebResponse, which stays null on failure.
        /// </summary>
        protected string PostData(string data, out WebResponse response_out)
        {
            // ServicePointManager settings are static, so this callback applies to every request
            // in the process.
            ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(MyRemoteCertificateValidationCallback);
            HttpWebRequest request = WebRequest.Create(SERVER_URL) as HttpWebRequest;
            request.ContentType = "application/json";
            request.Method = "POST";

            // These locals are shared with the callbacks below, which run on other threads and
            // write them before setting the flag.
            bool isRequestCallComplete = false;
            WebResponse response = null;
            String responseString = string.Empty;

            request.BeginGetRequestStream(new AsyncCallback((ar) =>
            {

                try
                {
                    var postStream = request.EndGetRequestStream(ar);
                    using (var writer = new StreamWriter(postStream))
                    {
                        writer.Write(data);
                        writer.Flush();
                    };

                    // Disposing the writer above closes the request stream, which HttpWebRequest
                    // requires before the response is requested.
                    request.BeginGetResponse(new AsyncCallback((a) =>
                    {
                        try
                        {
                            // HttpWebRequest throws WebException for error statuses such as 404 or
                            // 500, so those arrive in the catch rather than at the caller's status
                            // check.
                            response = request.EndGetResponse(a);
                            Stream responseStream = response.GetResponseStream();
                            using (var reader = new StreamReader(responseStream))
                            {
                                responseString = reader.ReadToEnd();
                            }
                            // Set here on success, and after OnFail on failure, so the loop below
                            // always ends and the caller gets a null response on failure.
                            isRequestCallComplete = true;
                        }
                        catch (Exception e) // WebException
                        {
                            WebException webEx = e as System.Net.WebException;
                            // A WebException that carries a response gives its body for the log; a
                            // refused connection or timeout carries none.
                            if (webEx != null && webEx.Response != null) using (var reader = new StreamReader(webEx.Response.GetResponseStream()))
                            {
                                responseString = reader.ReadToEnd();
                            }
                            NxLogger.Instance.LogError("Failed Sending POST Request to " + SERVER_URL + " payload: " + data + " error message: " + e.Message + " " + responseString);
                            OnFail(this._data);
                            isRequestCallComplete = true;
                        }
                    }), null);
                }
                catch (Exception e)
                {
                    // Failures before the response stage, such as writing the body, end here.
                    NxLogger.Instance.LogError("Failed Sending POST Request to " + SERVER_URL + " payload: " + data + " error message: " + e.Message);
                    OnFail(this._data);
                    isRequestCallComplete = true;
                }
            }), null);

            // The loop has no timeout of its own and ends only when a callback sets the flag;
            // exceptions from WebRequest.Create or BeginGetRequestStream themselves escape
            // PostData before reaching it.
            while (!isRequestCallComplete)
            {
                Thread.Sleep(50);
            }

            response_out = response;
            return responseString;
        }

        /// <summary>
        /// Appends data as URL-encoded query parameters. Null values throw.
        /// </summary>
        protected string GetData(Dictionary<string, object> data)
        {
            string responseData = string.Empty;
            try
            {
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(MyRemoteCertificateValidationCallback);
                string param = string.Empty;
                // With {a: 1, b: "x y"} the query becomes ?a=1&b=x%20y, in the dictionary's key
                // order.
                foreach (string key in data.Keys)
                {
                    if (param.Length == 0)
                    {
                        param += "?";
                    }
                    else
                    {
                        param += "&";
                    }
                    param += Uri.EscapeDataString(key) + "=" + Uri.EscapeDataString(data[key].ToString());
                }
                // SERVER_URL itself keeps the appended query after this call.
                string url = this.SERVER_URL = this.SERVER_URL + param;
                WebRequest request = WebRequest.Create(url);
                request.Credentials = CredentialCache.DefaultCredentials;
                WebResponse response = request.GetResponse();
                Stream dataStream = response.GetResponseStream();
                StreamReader reader = new StreamReader(dataStream);
                responseData = reader.ReadToEnd();
                reader.Close();
                response.Close();
            }
            catch (Exception e)
            {
                NxLogger.Instance.LogError("Failed Sending GET Request to " + SERVER_URL + " error message: " + e.Message);
                OnFail(this._data);
            }
            // On failure the return value is the empty string.
            return responseData;
        }

        /// <summary>
        /// Accepts the certificate only when SslPolicyErrors is None, so a name mismatch or an
        /// untrusted chain fails the request.
        /// </summary>
        public bool MyRemoteCertificateValidationCallback(System.Object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }

    }
}
