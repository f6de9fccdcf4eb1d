/*
 * Settings under the web key of BtConnectionSettings: a server string, a password, and the
 * integers period and maxev.
 */
using Newtonsoft.Json;

namespace Biometric.Infrastructure.IronLogic.Models.Common
{
    public class Web
    {
        [JsonProperty("server")]
        public string Server { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }

        [JsonProperty("period")]
        public int Period { get; set; }

        [JsonProperty("maxev")]
        public int Maxev { get; set; }
    }
}
