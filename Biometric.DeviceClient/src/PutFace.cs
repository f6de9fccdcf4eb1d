/*
 * Names a face record by library type, library ID and face ID for JSON serialization.
 */
using Newtonsoft.Json;

namespace Biometric.DeviceClient.Models
{
    public class PutFace
    {
        [JsonProperty("faceLibType")]
        public string? FaceLibType { get; set; }

        [JsonProperty("FDID")]
        public string? FDID { get; set; }

        [JsonProperty("FPID")]
        public string? FPID { get; set; }
    }
}
