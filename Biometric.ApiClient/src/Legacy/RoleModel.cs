/*
 * Maps one role's server record from JSON: its ids, organization, deletion flag, attendance limit
 * flag and maximum, and its mode.
 */
using System;
using Newtonsoft.Json;

namespace Biometric.ApiClient.Models
{
    /// <summary>
    /// The server's settings for one POS role (acl/role/): its mode and attendance limit.
    /// </summary>
    public class RoleModel
    {
        [JsonProperty("id")]
        public int Id { get; set; }
        [JsonProperty("ext_id")]
        public Guid ExtId { get; set; }
        [JsonProperty("org")]
        public int Org { get; set; }
        [JsonProperty("is_deleted")]
        public bool IsDeleted { get; set; }
        [JsonProperty("limit_attendance_duration")]
        public bool LimitAttendanceDuration { get; set; }
        [JsonProperty("max_attendance_duration")]
        public int MaxAttendanceDuration { get; set; }
        [JsonProperty("mode")]
        public Mode Mode { get; set; }
    }

    /// <summary>
    /// Members start at 1, so a Mode left at its default of 0 matches no named member.
    /// </summary>
    public enum Mode
    {
        TimeControl = 1,
        Main = 2
    }
}
