/*
 * Id and token pair for one external login provider, serialized as JSON.
 */
using Newtonsoft.Json;

namespace BELNEZA.Client.Model
{
    public class UserAuthService
    {
        [JsonProperty("id")]
        public string ID;
        [JsonProperty("token")]
        public string Token;
    }
}
