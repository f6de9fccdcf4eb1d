/*
 * Shapes the person record sent as JSON. EmployeeJson wraps a UserInfo under "UserInfo", which
 * carries identity, a local UI right, a door-open limit, a Valid period, door rights and per-door
 * RightPlan entries. Valid keeps its begin and end times as plain strings, so their format passes
 * through unchecked. Under Json.NET defaults, nullable members left null are written as JSON null,
 * while ints and bools are written with their values, for example maxOpenDoorTime as 0.
 */
using Newtonsoft.Json;

namespace Biometric.DeviceClient.Models
{
    /// <summary>
    /// Ties one door number to a plan template identifier, which is held as a string.
    /// </summary>
    public class RightPlan
    {
        [JsonProperty("doorNo")]
        public int DoorNo { get; set; }

        [JsonProperty("planTemplateNo")]
        public string? PlanTemplateNo { get; set; }
    }

    public class EmployeeJson
    {
        [JsonProperty("UserInfo")]
        public UserInfo? UserInfo { get; set; }
    }

    public class UserInfo
    {
        [JsonProperty("employeeNo")]
        public string? EmployeeNo { get; set; }

        [JsonProperty("name")]
        public string? Name { get; set; }

        [JsonProperty("userType")]
        public string? UserType { get; set; }

        [JsonProperty("gender")]
        public string? Gender { get; set; }

        [JsonProperty("localUIRight")]
        public bool LocalUIRight { get; set; }

        [JsonProperty("maxOpenDoorTime")]
        public int MaxOpenDoorTime { get; set; }

        [JsonProperty("Valid")]
        public Valid? Valid { get; set; }

        [JsonProperty("doorRight")]
        public string? DoorRight { get; set; }

        [JsonProperty("RightPlan")]
        public RightPlan[]? RightPlan { get; set; }

        [JsonProperty("userVerifyMode")]
        public string? UserVerifyMode { get; set; }
    }

    public class Valid
    {
        [JsonProperty("enable")]
        public bool Enable { get; set; }

        [JsonProperty("beginTime")]
        public string? BeginTime { get; set; }

        [JsonProperty("endTime")]
        public string? EndTime { get; set; }

        [JsonProperty("timeType")]
        public string? TimeType { get; set; }
    }
}
