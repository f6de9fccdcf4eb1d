using Newtonsoft.Json;

namespace Biometric.DeviceClient.Models
{
    /// <summary>
    /// Body of the key attendance setting: the status and label one terminal key gives.
    /// </summary>
    public class SetAttendanceStatus
    {
        [JsonProperty("Attendance")]
        public AttendanceLabel Attendance;
    }
}
