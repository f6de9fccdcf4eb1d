/*
 * Close policy that closes an attendance at the first end of working day at or after its open
 * time, once that moment has passed.
 */
using Biometric.Core.Enums;
using Biometric.Core.Interfaces;
using Biometric.Core.Models;

namespace Biometric.Core.Policies;

public class WorkHoursClosePolicy : IAttendanceClosePolicy
{
    public AttendanceDurationLimitMode Mode => AttendanceDurationLimitMode.CloseOnEndWorkingDay;

    public AttendanceCloseReason CloseReason => AttendanceCloseReason.WorkHoursLimit;

    public DateTimeOffset? GetCloseTime(Attendance attendance, ISettingsProvider settings)
    {
        if (settings.AttendanceDurationLimitMode != Mode)
            return null;

        TimeOnly timeOfEndWorkingDay = settings.TimeEndWorkingDate;

        // Built from OpenTime's calendar date with no offset, so converting it to DateTimeOffset
        // applies the local zone. Example: with day end 18:00, opening at 22:00 rolls to 18:00
        // next day, while opening at 09:00 keeps 18:00 the same day.
        DateTime workingEndTimestamp = new(attendance.OpenTime.Year, attendance.OpenTime.Month, attendance.OpenTime.Day,
            timeOfEndWorkingDay.Hour, timeOfEndWorkingDay.Minute, timeOfEndWorkingDay.Second);

        if (workingEndTimestamp < attendance.OpenTime) // working day ended
            workingEndTimestamp = workingEndTimestamp.AddDays(1); // next day

        if (workingEndTimestamp >= DateTimeOffset.Now) // closing time didn't come yet
            return null;

        return workingEndTimestamp;
    }
}
