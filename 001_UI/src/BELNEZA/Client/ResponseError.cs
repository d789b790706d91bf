/*
 * Defines the error and response shapes the client works with. ResponseError carries a message key
 * and flags that decide retry and display, with factory methods for standard failures. The wrapper
 * classes map server JSON through Newtonsoft attributes, and Payload pairs headers with a body.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace BELNEZA.Client
{
    public class ResponseError
    {
        public string message;
        public int statusCode;
        public bool retriable;
        public bool fatal;
        public bool silent;
        public bool ignore;

        /// <summary>
        /// Read from Client.DEFAULT_DELAY_RETRY_SECONDS at construction: 5, unless that static was
        /// changed before the error is created.
        /// </summary>
        public int retryDelaySeconds = Client.DEFAULT_DELAY_RETRY_SECONDS;

        public ResponseError()
        {
        }

        public ResponseError(string message)
        {
            this.message = message;
        }

        public static ResponseError ParsingError()
        {
            return new ResponseError() { message = "ID_ERROR_PARSING_RESPONSE", statusCode = 0, retriable = true };
        }

        /// <summary>
        /// TimedOut and NoConnection differ only in their message key; both are retriable and
        /// fatal.
        /// </summary>
        public static ResponseError TimedOut()
        {
            return new ResponseError() { message = "ID_ERROR_CANNOT_CONNECT", statusCode = 0, retriable = true, fatal = true };
        }

        public static ResponseError NoConnection()
        {
            return new ResponseError() { message = "ID_ERROR_CONNECTION_NOT_AVAIL", statusCode = 0, retriable = true, fatal = true };
        }

        public static ResponseError SilentSocketIOError()
        {
            // Uses NoConnection's message key but is not fatal and is silent.
            return new ResponseError() { message = "ID_ERROR_CONNECTION_NOT_AVAIL", statusCode = 0, retriable = true, fatal = false, silent = true};
        }

        public static ResponseError ServerUnavailable(int statusCode)
        {
            return new ResponseError() { message = "ID_ERROR_SERVER_UNAVAIL", statusCode = statusCode, retriable = true, fatal = true };
        }

        /// <summary>
        /// The only factory here that marks the error as not retriable.
        /// </summary>
        public static ResponseError Aborted()
        {
            return new ResponseError() { message = "ID_ERROR_ABORTED", statusCode = 0, retriable = false, silent=true  };
        }
    }

    /// <summary>
    /// Newtonsoft fills the public fields by name; JsonProperty maps the "inventory", "ts" and
    /// "res_id" keys.
    /// </summary>
    public class BaseResponseWrapper 
    {        
        //Common responses
        public BELNEZA.Client.Model.User user;
        public Model.UserStat stat;

        [JsonProperty("inventory")]
        public Model.Inventory Inventory;
        public Dictionary<string, string> headers;
        public ResponseGameData gamedata;
        [JsonProperty("ts")]
        public double TS;
        public ResponseError error;
        [JsonProperty("res_id")]
        public string ResponseId;

        // Pass through object, not serialized from response
        [Newtonsoft.Json.JsonIgnore]
        public BestHTTP.HTTPResponse httpResponse;

        /// <summary>
        /// Also excluded from JSON, so a deserialized wrapper holds null here until code sets it.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public RequestBuilder OriginalRequest;

        public BaseResponseWrapper()
        {
        }
    }

    public class ResponseGameData
    {
        public string version;
        public string hash;
        public string url;

        public ResponseGameData()
        {
        }
    }

    /// <summary>
    /// Adds the typed result field on top of the common fields.
    /// </summary>
    public class ResponseWrapper<T>: BaseResponseWrapper
    {
        public T result;       

        public ResponseWrapper() : base()
        {
        }
    }

    public class Payload
    {
        public System.Object body;
        public Dictionary<string, string> headers = new Dictionary<string,string>();

        /// <summary>
        /// The constructor overwrites the field's empty dictionary, so a null headers argument
        /// leaves headers null.
        /// </summary>
        public Payload(Dictionary<string,string> headers, System.Object body)
        {
            this.headers = headers;
            this.body = body;
        }
    }
}
