/*
 * Maps one attendance-status entry: an enable flag, a status value and its label text.
 */
using Newtonsoft.Json;

namespace Biometric.DeviceClient.Models
{
    public class AttendanceLabel
    {
        [JsonProperty("enable")]
        public bool Enable;
        [JsonProperty("attendanceStatus")]
        public string AttendanceStatus;
        [JsonProperty("label")]
        public string Label;
    }
}
