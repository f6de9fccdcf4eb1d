/*
 * Wraps the attendance mode under the "AttendanceMode" JSON key. It holds a mode string and a flag
 * for whether an attendance status is required.
 */
using Newtonsoft.Json;

namespace Biometric.DeviceClient.Models
{
    public class AttendanceModeForScanner
    {
        [JsonProperty("AttendanceMode")]
        public AttendanceMode AttendanceMode;
    }

    public class AttendanceMode
    {
        [JsonProperty("mode")]
        public string Mode;
        [JsonProperty("reqAttendanceStatus")]
        public bool ReqAttendanceStatus;
    }
}
