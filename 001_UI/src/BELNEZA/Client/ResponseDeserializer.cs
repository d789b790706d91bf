/*
 * Turns socket acks and HTTP bodies into either a typed response or a ResponseError. In socket
 * acks the error is in the first argument and the result in the second; in HTTP bodies the error
 * is the response's error field. Errors for background requests are marked silent, and any
 * exception thrown while parsing is reported as a parsing error.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BELNEZA.Client
{
    public class ResponseDeserializer
    {
        public ResponseDeserializer()
        {
        }

        public static void DeserializeSocketResponse<T>(RequestBuilder req, object[] args, Action<ResponseError, T> callback)
        {
            var endpoint = string.Empty;
            if (req != null)
            {
                endpoint = req.Path;
            }
            try
            {
                // Both arguments are read before any check. An ack with fewer than two arguments
                // throws here and is reported as a parsing error.
                var dic1 = args[0] as Dictionary<string, object>;
                var dic2 = args[1] as Dictionary<string, object>;
                // A dictionary in the first argument means the server returned an error. It is
                // turned into a ResponseError by round-tripping through JSON.
                if (dic1 != null)
                {
                    var error = JsonConvert.DeserializeObject<ResponseError>(JsonConvert.SerializeObject(dic1));
                    if (req != null && req.IsBackground)
                    {
                        error.silent = true;
                    }
                    callback(error, default(T));
                    return;
                }
                string jsonStr = null;
                // The result may come as a ready JSON string or as a dictionary. A null dictionary
                // serializes to null, so the callback receives neither an error nor an object.
                if (dic2 == null && args[1] is string)
                {
                    jsonStr = args[1] as string;
                } else
                {
                    jsonStr = JsonConvert.SerializeObject(dic2);
                }
                var obj = JsonConvert.DeserializeObject<T>(jsonStr);
                callback(null, obj);
            }
            catch (Exception)
            {
                callback(ResponseError.ParsingError(), default(T));
            }
        }

        public static void DeserializeHTTPResponse<T>(RequestBuilder req, string data, Action<ResponseError, T> callback) where T : BaseResponseWrapper
        {
            try
            {
                var obj = JsonConvert.DeserializeObject<T>(data);
                // An empty body or a body of null gives a null object. Reading its error field
                // then throws, and the catch reports it as a parsing error.
                if (obj.error != null)
                {
                    if (req != null && req.IsBackground)
                    {
                        obj.error.silent = true;
                    }
                    callback(obj.error, null);
                    return;
                }
                callback(null, obj);
            }
            catch (Exception)
            {
                callback(ResponseError.ParsingError(), null);
            }
        }
    }
}
