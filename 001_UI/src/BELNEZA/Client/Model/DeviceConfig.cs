/*
 * JSON shape for device hardware details; User.UpdateUserInfo fills it from Unity SystemInfo, and
 * each field maps to a lowercase key.
 */
using Newtonsoft.Json;

namespace BELNEZA.Client.Model
{
    public class DeviceConfig
    {
        [JsonProperty ("model")]
        public string Model;
        [JsonProperty ("gpu")]
        public string GPU;
        [JsonProperty ("cpu")]
        public string CPU;
        [JsonProperty ("os")]
        public string OS;
        [JsonProperty ("ram")]
        public int Ram;
        [JsonProperty ("pixels")]
        public int Pixels;
    }
}
