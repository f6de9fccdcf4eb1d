/*
 * Maps a controller's numeric id and its name. A missing name stays null.
 */
using Newtonsoft.Json;

namespace Biometric.DeviceClient.Models
{
    public class ControllerName
    {
        [JsonProperty("id")]
        public int Id { get; set; }
        [JsonProperty("name")]
        public string? Name { get; set; }
    }
}
