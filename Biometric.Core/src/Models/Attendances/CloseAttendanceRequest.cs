/*
 * AttendanceToClose must be set at creation; EventTime and ControllerId otherwise stay at their
 * default values.
 */
namespace Biometric.Core.Models.Attendances;
public class CloseAttendanceRequest
{
    public required Attendance AttendanceToClose { get; set; }
    public DateTimeOffset EventTime { get; set; }
    public int ControllerId { get; set; }
}
