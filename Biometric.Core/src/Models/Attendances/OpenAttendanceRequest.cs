/*
 * Employee must be set at creation; EventTime and ControllerId stay at their defaults if not
 * assigned.
 */
namespace Biometric.Core.Models.Attendances;
public class OpenAttendanceRequest
{
    public required Employee Employee { get; set; }
    public DateTimeOffset EventTime { get; set; }
    public int ControllerId { get; set; }
}
