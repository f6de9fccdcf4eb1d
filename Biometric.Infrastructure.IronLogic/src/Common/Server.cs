/*
 * Port and allowip values nested under the server key of BtConnectionSettings, with allowip kept
 * as an unparsed string.
 */
using Newtonsoft.Json;

namespace Biometric.Infrastructure.IronLogic.Models.Common
{
    public class Server
    {
        [JsonProperty("port")]
        public int Port { get; set; }

        [JsonProperty("allowip")]
        public string Allowip { get; set; }
    }
}
