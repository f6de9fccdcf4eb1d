/*
 * Maps a connection-settings JSON object through Newtonsoft.Json attributes, with one lower-case
 * key per property. The nested keys deserialize into the Web, Server, Client, Offline and Webjson
 * classes.
 */
using Newtonsoft.Json;

namespace Biometric.Infrastructure.IronLogic.Models.Common
{
    public class BtConnectionSettings
    {
        [JsonProperty("auth")]
        public string Auth { get; set; }

        /// <summary>
        /// Mode is read as an integer here, while the status model keeps its mode as a string.
        /// </summary>
        [JsonProperty("mode")]
        public int Mode { get; set; }

        [JsonProperty("web")]
        public Web Web { get; set; }

        [JsonProperty("server")]
        public Server Server { get; set; }

        [JsonProperty("client")]
        public Client Client { get; set; }

        [JsonProperty("offline")]
        public Offline Offline { get; set; }

        [JsonProperty("webjson")]
        public Webjson Webjson { get; set; }
    }
}
