/*
 * Wraps the access-control settings under the outer "AcsCfg" JSON key.
 */
using Newtonsoft.Json;

namespace Biometric.DeviceClient.Models
{
    public class AcsCfgRoot
    {
        [JsonProperty("AcsCfg")]
        public AcsCfg? AcsCfg { get; set; }
    }
}
