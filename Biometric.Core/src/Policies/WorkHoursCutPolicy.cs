/*
 * Once the working day an attendance falls in has ended, this policy closes the attendance one
 * minute after it opened rather than at day end.
 */
using Biometric.Core.Enums;
using Biometric.Core.Interfaces;
using Biometric.Core.Models;

namespace Biometric.Core.Policies;

public class WorkHoursCutPolicy : IAttendanceClosePolicy
{
    public AttendanceDurationLimitMode Mode => AttendanceDurationLimitMode.CutOnEndWorkingDay;

    public AttendanceCloseReason CloseReason => AttendanceCloseReason.WorkHoursLimit;

    public DateTimeOffset? GetCloseTime(Attendance attendance, ISettingsProvider settings)
    {
        if (settings.AttendanceDurationLimitMode != Mode)
            return null;

        var timeOfEndWorkingDay = settings.TimeEndWorkingDate;

        DateTime workingEndTimestamp = new(attendance.OpenTime.Year, attendance.OpenTime.Month, attendance.OpenTime.Day,
            timeOfEndWorkingDay.Hour, timeOfEndWorkingDay.Minute, timeOfEndWorkingDay.Second);

        if (attendance.OpenTime > workingEndTimestamp) // working day ended
            workingEndTimestamp = workingEndTimestamp.AddDays(1); // until next day

        if (workingEndTimestamp >= DateTime.Now) // closing time didn't come yet
            return null;

        // Example: day end 18:00, opened at 09:00; after 18:00 the result is 09:01. Opening
        // exactly at 18:00 keeps the same day, since only a later open rolls over.
        DateTimeOffset closeTime = attendance.OpenTime.AddMinutes(1);

        if (closeTime >= DateTimeOffset.Now)
            return null;

        return closeTime;
    }
}
