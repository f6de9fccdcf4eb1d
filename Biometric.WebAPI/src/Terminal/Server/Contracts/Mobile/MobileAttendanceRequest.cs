/*
 * JSON envelope for mobile attendance posts, with the attendance under "attendance" and a GUID
 * under "pmid"; MobileEndpoints rejects it when the attendance is absent.
 */
using System.Text.Json.Serialization;
using MobileAttendance = Biometric.Core.Models.Attendances.MobileAttendanceRequset;

namespace Biometric.WebAPI.Terminal.Server.Contracts.Mobile;

public class MobileAttendanceRequest
{
    [JsonPropertyName("attendance")]
    public MobileAttendance Attendance { get; set; }

    [JsonPropertyName("pmid")]
    public Guid Pmid { get; set; }
}
