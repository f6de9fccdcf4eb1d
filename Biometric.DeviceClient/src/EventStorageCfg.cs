/*
 * Maps event storage settings under the "EventStorageCfg" key: a mode string and an integer
 * period, which is 0 when the key is absent.
 */
using Newtonsoft.Json;

namespace Biometric.DeviceClient.Models
{
    public class EventStorageConfig
    {
        [JsonProperty("EventStorageCfg")]
        public EventStorageCfg? EventStorageCfg { get; set; }
    }

    public class EventStorageCfg
    {
        [JsonProperty("mode")]
        public string? Mode { get; set; }

        [JsonProperty("period")]
        public int Period { get; set; }
    }
}
