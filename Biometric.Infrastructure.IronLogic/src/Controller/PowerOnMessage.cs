/*
 * Power-on message from a controller. It carries two firmware strings, the active and mode
 * integers also found in PingMessage, and the controller IP kept as a string.
 */
using Newtonsoft.Json;

namespace Biometric.Infrastructure.IronLogic.Models.Controller
{
    public class PowerOnMessage : Message
    {
        [JsonProperty("fw")]
        public string Fw { get; set; }

        [JsonProperty("conn_fw")]
        public string ConnFw { get; set; }

        [JsonProperty("active")]
        public int Active { get; set; }

        [JsonProperty("mode")]
        public int Mode { get; set; }

        [JsonProperty("controller_ip")]
        public string ControllerIp { get; set; }
    }
}
