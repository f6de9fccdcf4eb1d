/*
 * Wraps one event notification: the sender's address, the time and the kind of event at the top
 * level, with the access-control details nested under the key AccessControllerEvent, whose JSON
 * name is capitalized unlike the others.
 */
using Newtonsoft.Json;
using System;

namespace Biometric.DeviceClient.Models
{
    public class AccessControllerEventRoot
    {
        [JsonProperty("ipAddress")]
        public string IpAddress { get; set; }
        [JsonProperty("portNo")]
        public int PortNo { get; set; }
        [JsonProperty("protocol")]
        public string Protocol { get; set; }
        [JsonProperty("channelID")]
        public int ChannelID { get; set; }
        [JsonProperty("dateTime")]
        public DateTime DateTime { get; set; }
        [JsonProperty("activePostCount")]
        public int ActivePostCount { get; set; }
        [JsonProperty("eventType")]
        public string EventType { get; set; }
        [JsonProperty("eventState")]
        public string EventState { get; set; }
        [JsonProperty("eventDescription")]
        public string EventDescription { get; set; }
        /// <summary>
        /// Null when the key is missing, so readers must check it before touching its fields.
        /// </summary>
        [JsonProperty("AccessControllerEvent")]
        public AccessControllerEvent AccessControllerEvent { get; set; }
    }
}
