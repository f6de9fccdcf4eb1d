/*
 * Lists the face records to delete. Each FPID value is wrapped in its own object, so the JSON
 * reads "FPID":[{"value":...}].
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Biometric.DeviceClient.Models
{
    public class DelFaceRecord
    {
        [JsonProperty("FPID")]
        public List<FaceToDelete>? FPID { get; set; }
    }

    public class FaceToDelete
    {
        [JsonProperty("value")]
        public string? Value { get; set; }
    }
}
