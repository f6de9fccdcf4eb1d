/*
 * Remote address and port pair nested under the client key of BtConnectionSettings.
 */
using Newtonsoft.Json;

namespace Biometric.Infrastructure.IronLogic.Models.Common
{
    public class Client
    {
        [JsonProperty("remaddr")]
        public string Remaddr { get; set; }

        [JsonProperty("remport")]
        public int Remport { get; set; }
    }
}
