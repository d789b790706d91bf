// Stand-in for Cyletix.JSON, the SDK maker's org.json-style JSON library shipped beside the NxSignal
// analytics SDK (JSONObject, JSONArray, JSONException). Parsing and writing are handed to Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Cyletix.JSON
{
    /// <summary>
    /// Parses JSON text with Newtonsoft.Json into a tree of JSONObject dictionaries and JSONArray
    /// lists, turning whole numbers that fit in an int into int and leaving others as long or
    /// double. Typed getters throw JSONException when a key or index is missing or holds another
    /// type, and getInt and getBool also accept numeric or boolean strings. convertToString writes
    /// the tree back through JsonConvert.
    /// </summary>
    public class JSONException : Exception
    {
        public JSONException(string message, Exception inner = null) : base(message, inner) { }
    }

    /// <summary>A JSON object as a dictionary: nested objects are JSONObject, arrays JSONArray, JSON null is null.</summary>
    public class JSONObject : Dictionary<string, object>
    {
        public JSONObject() { }
        public JSONObject(Dictionary<string, object> map) : base(map) { }
        public JSONObject(string json)
        {
            if (Parse(json) is not JSONObject parsed) throw new JSONException("A JSON text must begin with '{'");
            foreach (var pair in parsed) Add(pair.Key, pair.Value);
        }

        internal static object Parse(string json)
        {
            try
            {
                using var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Double };
                return FromToken(JToken.ReadFrom(reader));
            }
            catch (JsonException e) { throw new JSONException(e.Message, e); }
        }

        static object FromToken(JToken token)
        {
            switch (token)
            {
                case JObject o:
                    var obj = new JSONObject();
                    foreach (var p in o.Properties()) obj[p.Name] = FromToken(p.Value);
                    return obj;
                case JArray a:
                    var arr = new JSONArray();
                    foreach (var item in a) arr.Add(FromToken(item));
                    return arr;
                default:
                    var v = ((JValue)token).Value;
                    return v is long l && l >= int.MinValue && l <= int.MaxValue ? (int)l : v;
            }
        }

        public object getObject(string key) =>
            TryGetValue(key, out var v) ? v : throw new JSONException("JSONObject[\"" + key + "\"] not found.");

        T Get<T>(string key, string what) =>
            getObject(key) is T t ? t : throw new JSONException("JSONObject[\"" + key + "\"] is not a " + what + ".");

        public string getString(string key) => Get<string>(key, "string");
        public JSONObject getJSONObject(string key) => Get<JSONObject>(key, "JSONObject");
        public JSONArray getJSONArray(string key) => Get<JSONArray>(key, "JSONArray");

        public int getInt(string key)
        {
            var v = getObject(key);
            if (v is int or long or double or float or decimal or short or byte) return Convert.ToInt32(v, CultureInfo.InvariantCulture);
            if (v is string s && int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var n)) return n;
            throw new JSONException("JSONObject[\"" + key + "\"] is not an int.");
        }

        public bool getBool(string key)
        {
            var v = getObject(key);
            if (v is bool b) return b;
            if (v is string s && bool.TryParse(s, out b)) return b;
            throw new JSONException("JSONObject[\"" + key + "\"] is not a Boolean.");
        }

        public bool has(string key) => ContainsKey(key);
        public ICollection<string> getKeySet() => Keys;
        public void put(string key, object value) => this[key] = value;
        public string convertToString() => JsonConvert.SerializeObject(this);
        public override string ToString() => convertToString();
    }

    /// <summary>A JSON array as a list of the same value types as JSONObject.</summary>
    public class JSONArray : List<object>
    {
        public int length() => Count;
        public void addValue(object value) => Add(value);
        public JSONObject getJSONObject(int index) => Get<JSONObject>(index, "JSONObject");
        public string getString(int index) => Get<string>(index, "string");

        T Get<T>(int index, string what) =>
            index >= 0 && index < Count && this[index] is T t ? t : throw new JSONException("JSONArray[" + index + "] is not a " + what + ".");
    }
}
