// Stand-in for the Fizz SDK's SimpleJSON-style Fizz.Common.Json (JSONNode/JSONClass), kept on Newtonsoft.Json's JToken.
using System;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Fizz.Common.Json
{
    public class JSONNode
    {
        internal readonly JToken Token;

        internal JSONNode(JToken token) { Token = token; }

        /// <summary>The child under key, or null when there is none (or this is not an object).</summary>
        public JSONNode this[string key]
        {
            get { return Token is JObject o && o.TryGetValue(key, out JToken t) ? new JSONNode(t) : null; }
            set { ((JObject)Token)[key] = value == null ? JValue.CreateNull() : value.Token; }
        }

        public string Value => Token is JValue v ? Convert.ToString(v.Value, CultureInfo.InvariantCulture) : Token.ToString(Formatting.None);

        public static JSONNode Parse(string json) => new JSONNode(JToken.Parse(json));

        public static implicit operator JSONNode(string s) => new JSONNode(new JValue(s));

        public override string ToString() => Token.ToString(Formatting.None);
    }

    public class JSONClass : JSONNode
    {
        public JSONClass() : base(new JObject()) { }
    }
}
