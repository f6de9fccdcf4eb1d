/*
 * Settings under the webjson key of BtConnectionSettings. Like Web, it carries server, period and
 * password, and it adds a login plus a protocol flag read as a JSON boolean.
 */
using Newtonsoft.Json;

namespace Biometric.Infrastructure.IronLogic.Models.Common
{
    public class Webjson
    {
        [JsonProperty("server")]
        public string Server { get; set; }

        [JsonProperty("period")]
        public int Period { get; set; }

        [JsonProperty("protocol")]
        public bool Protocol { get; set; }

        [JsonProperty("login")]
        public string Login { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }
    }
}
