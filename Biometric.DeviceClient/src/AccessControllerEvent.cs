/*
 * Maps the access-control part of a device event from JSON. Newtonsoft.Json binds each property to
 * the key named in its JsonProperty attribute, so renaming a property in C# leaves the wire format
 * unchanged.
 */
using Newtonsoft.Json;

namespace Biometric.DeviceClient.Models
{
    public class AccessControllerEvent
    {
        [JsonProperty("deviceName")]
        public string DeviceName { get; set; }
        [JsonProperty("majorEventType")]
        public int MajorEventType { get; set; }
        [JsonProperty("subEventType")]
        public int SubEventType { get; set; }
        /// <summary>
        /// Optional keys like this one stay null when absent; the string? marks only document that,
        /// they do not change how values are read.
        /// </summary>
        [JsonProperty("cardNo")]
        public string? CardNo { get; set; }
        [JsonProperty("cardType")]
        public int CardType { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        /// <summary>
        /// Integer keys missing from the JSON leave 0, while an explicit JSON null for any int
        /// property makes Newtonsoft.Json throw during deserialization.
        /// </summary>
        [JsonProperty("cardReaderKind")]
        public int CardReaderKind { get; set; }
        [JsonProperty("cardReaderNo")]
        public int CardReaderNo { get; set; }
        [JsonProperty("verifyNo")]
        public int VerifyNo { get; set; }
        [JsonProperty("employeeNoString")]
        public string EmployeeNoString { get; set; }
        [JsonProperty("serialNo")]
        public int SerialNo { get; set; }
        [JsonProperty("userType")]
        public string UserType { get; set; }
        [JsonProperty("currentVerifyMode")]
        public string? CurrentVerifyMode { get; set; }
        [JsonProperty("currentEvent")]
        public bool CurrentEvent { get; set; }
        [JsonProperty("frontSerialNo")]
        public int FrontSerialNo { get; set; }
        [JsonProperty("attendanceStatus")]
        public string? AttendanceStatus { get; set; }
        [JsonProperty("label")]
        public string? Label { get; set; }
        [JsonProperty("statusValue")]
        public int StatusValue { get; set; }
        /// <summary>
        /// Kept as raw text; no set of allowed values is enforced here.
        /// </summary>
        [JsonProperty("mask")]
        public string Mask { get; set; }
        [JsonProperty("helmet")]
        public string Helmet { get; set; }
        [JsonProperty("picturesNumber")]
        public int PicturesNumber { get; set; }
        [JsonProperty("purePwdVerifyEnable")]
        public bool PurePwdVerifyEnable { get; set; }
    }
}
