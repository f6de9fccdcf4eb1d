/*
 * Close policy that ends an attendance after its role's maximum duration in minutes. It is gated
 * by the role-limit setting rather than by the duration limit mode.
 */
using Biometric.Core.Enums;
using Biometric.Core.Interfaces;
using Biometric.Core.Models;

namespace Biometric.Core.Policies;

public class RoleLimitPolicy : IAttendanceClosePolicy
{
    public AttendanceDurationLimitMode Mode => AttendanceDurationLimitMode.CloseByRole;

    public AttendanceCloseReason CloseReason => AttendanceCloseReason.RoleDurationLimit;

    public DateTimeOffset? GetCloseTime(Attendance attendance, ISettingsProvider settings)
    {
        if (!settings.LimitAttendanceDurationByRoles)
            return null;

        // role is null only if employee is deleted
        if (attendance.Role == null || attendance.Role.MaxAttendanceDuration == 0)
            return null;

        // Example: opened at 09:00 with MaxAttendanceDuration 480 gives 17:00, which is returned
        // only after 17:00 has passed; a zero limit means no limit.
        var potentialCloseTime = attendance.OpenTime.AddMinutes(attendance.Role.MaxAttendanceDuration);

        if (potentialCloseTime >= DateTimeOffset.Now) // time didn't come yet
            return null;

        return potentialCloseTime;
    }
}
