using Newtonsoft.Json;

namespace Biometric.Infrastructure.IronLogic.Models.Controller
{
    /// <summary>
    /// One controller event of an events message: its code, card, time and flags as sent.
    /// </summary>
    public class EventNode
    {
        [JsonProperty("event")]
        public int Event { get; set; }

        [JsonProperty("card")]
        public string Card { get; set; }

        [JsonProperty("time")]
        public string Time { get; set; }

        [JsonProperty("flag")]
        public int Flag { get; set; }
    }
}
