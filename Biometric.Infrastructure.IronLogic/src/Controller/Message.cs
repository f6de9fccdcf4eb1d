/*
 * Base controller message holding the id and operation keys that the ping, power-on and events
 * messages inherit.
 */
using Newtonsoft.Json;

namespace Biometric.Infrastructure.IronLogic.Models.Controller
{
    public class Message
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("operation")]
        public string Operation { get; set; }
    }
}
