using System;
using Newtonsoft.Json;

namespace Biometric.ApiClient.Models
{
    /// <summary>
    /// A device as the server keeps it (controllers/); ConnectionProperties is the device's
    /// connection-properties object as JSON.
    /// </summary>
    public class Controller
    {
        [JsonProperty("id")]
        public int Id { get; set; }
        [JsonProperty("controller_id")]
        public Guid ControllerId { get; set; }
        [JsonProperty("title")]
        public string Title { get; set; }
        [JsonProperty("connection_properties")]
        public object ConnectionProperties { get; set; }
        [JsonProperty("controller_model")]
        public ControllerModelEnum ControllerModel { get; set; }
        [JsonProperty("working_mode")]
        public WorkingMode WorkingMode { get; set; }
        [JsonProperty("org_unit")]
        public int OrgUnit { get; set; }
        [JsonProperty("zone")]
        public int Zone { get; set; }
    }

    public enum ControllerModelEnum
    {
        csmae1r,
        hikvision,
        HikvisionNetwork,
        FingerVeinScanner_Hikvision_DS_K1T671_Series,
        ZkBiometric,
        ZKFingerAuto
    }

    public enum WorkingMode
    {
        AccesControl,
        Attendance
    }

    /// <summary>
    /// How to reach a Hikvision terminal.
    /// </summary>
    public class HikvisonControllerConnectionProperties
    {
        public string Ip { get; set; }
        public int WebPort { get; set; }
        public int ApiPort { get; set; }
        public string Login { get; set; }
        public string Pass { get; set; }
    }

    /// <summary>
    /// Which ZK reader on which workstation.
    /// </summary>
    public class ZKControllerConnectionProperties
    {
        public string SerialNumber { get; set; }
        public string ComputerName { get; set; }
    }
}
