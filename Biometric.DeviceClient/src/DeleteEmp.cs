/*
 * Builds the person-delete condition. DeleteEmp wraps UserInfoDelCond, whose array of
 * EmployeeNoList objects names each employee number to remove. The card search also reuses
 * EmployeeNoList.
 */
using Newtonsoft.Json;

namespace Biometric.DeviceClient.Models
{
    public class EmployeeNoList
    {
        [JsonProperty("employeeNo")]
        public string? EmployeeNo { get; set; }
    }

    public class DeleteEmp
    {
        [JsonProperty("UserInfoDelCond")]
        public UserInfoDelCond? UserInfoDelCond { get; set; }
    }

    public class UserInfoDelCond
    {
        [JsonProperty("EmployeeNoList")]
        public EmployeeNoList[]? EmployeeNoList { get; set; }
    }
}
