/*
 * Maps a status JSON object (serial number, mode, connection, firmware strings, uptime and time)
 * through Newtonsoft.Json keys.
 */
using Newtonsoft.Json;

namespace Biometric.Infrastructure.IronLogic.Models.Common
{
    public class BtStatModel
    {
        [JsonProperty("sn")]
        public string Sn { get; set; }

        [JsonProperty("mode")]
        public string Mode { get; set; }

        [JsonProperty("conn")]
        public string Conn { get; set; }

        [JsonProperty("ctrlfw")]
        public string Ctrlfw { get; set; }

        [JsonProperty("wififw")]
        public string Wififw { get; set; }

        [JsonProperty("uptime")]
        public string Uptime { get; set; }

        /// <summary>
        /// Language and Config are the only integer fields in the model; every other value stays as
        /// the raw string it arrives as.
        /// </summary>
        [JsonProperty("language")]
        public int Language { get; set; }

        [JsonProperty("config")]
        public int Config { get; set; }

        [JsonProperty("ctrl_time")]
        public string CtrlTime { get; set; }
    }
}
