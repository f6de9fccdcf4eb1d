/*
 * Ping message that adds the active and mode integers to the base Message fields.
 */
using Newtonsoft.Json;

namespace Biometric.Infrastructure.IronLogic.Models.Controller
{
    public class PingMessage : Message
    {
        /// <summary>
        /// Because of new, code holding a PingMessage reads this Id, while code holding it as a
        /// Message reads the base Id.
        /// </summary>
        [JsonProperty("id")]
        public new int Id { get; set; }

        [JsonProperty("active")]
        public int Active { get; set; }

        [JsonProperty("mode")]
        public int Mode { get; set; }
    }
}
