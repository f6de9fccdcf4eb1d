/*
 * Verifies how AttendanceCloseDecisionService chooses whether, when and why an attendance closes,
 * given the call context (manual, automatic, controller, mobile), the duration-limit mode and
 * whether role limits apply. Each case builds a fresh service over substituted settings and the
 * three real close policies, then asks for one decision. The expected values show that the
 * earliest due policy time wins, and that an event time beats it only when it is not later. They
 * also show which outcomes may replace a close that already exists.
 */
using Biometric.Core.Enums;
using Biometric.Core.Interfaces;
using Biometric.Core.Models;
using Biometric.Core.Policies;
using Biometric.Core.Services;
using NSubstitute;

namespace Biometric.Tests.Core;

public class AttendanceCloseDecisionTests
{
    /// <summary>
    /// Two days before today at 09:00, so every policy limit measured from it has already passed
    /// when a test runs.
    /// </summary>
    private static readonly DateTimeOffset Opened = new(DateTime.Today.AddDays(-2).AddHours(9));

    private static AttendanceCloseDecisionService Service(AttendanceDurationLimitMode mode, bool byRoles)
    {
        var settings = Substitute.For<ISettingsProvider>();
        settings.AttendanceDurationLimitMode.Returns(mode);
        settings.LimitAttendanceDurationByRoles.Returns(byRoles);
        // A working day ending at 18:00 is nine hours after Opened, which the end-of-day case
        // depends on.
        settings.TimeEndWorkingDate.Returns(new TimeOnly(18, 0));
        return new AttendanceCloseDecisionService(settings,
            [new RoleLimitPolicy(), new WorkHoursClosePolicy(), new WorkHoursCutPolicy()]);
    }

    /// <summary>
    /// Only the role's MaxAttendanceDuration, in minutes, and the open time vary between cases.
    /// </summary>
    private static Attendance Attendance(int roleLimitMinutes, DateTimeOffset? opened = null) => new()
    {
        Employee = new Employee { ExternalId = 1, Card = "1" },
        Role = new Role { Id = 1, MaxAttendanceDuration = roleLimitMinutes },
        OpenTime = opened ?? Opened,
    };

    [Fact]
    public void ManualCloseTakesTheGivenTimeAndOverrides()
    {
        var at = Opened.AddHours(3);
        var decision = Service(AttendanceDurationLimitMode.CloseOnEndWorkingDay, true)
            .MakeDecision(Attendance(60), at, AttendanceCloseContext.Manual);

        Assert.True(decision.ShouldClose && decision.CanOverrideExistingClose);
        Assert.Equal(at, decision.CloseTime);
        Assert.Equal(AttendanceCloseReason.ManualEdit, decision.Reason);
    }

    [Fact]
    public void AutomaticCloseUsesTheEarliestDuePolicy()
    {
        // With role limits off and the mode Disabled, no policy applies, so nothing closes.
        Assert.False(Service(AttendanceDurationLimitMode.Disabled, false)
            .MakeDecision(Attendance(60), null, AttendanceCloseContext.Automatic).ShouldClose);
        // An attendance opened just now has not reached its 60-minute limit, so nothing closes
        // yet.
        Assert.False(Service(AttendanceDurationLimitMode.Disabled, true)
            .MakeDecision(Attendance(60, DateTimeOffset.Now), null, AttendanceCloseContext.Automatic).ShouldClose);

        var byRole = Service(AttendanceDurationLimitMode.Disabled, true)
            .MakeDecision(Attendance(60), null, AttendanceCloseContext.Automatic);
        Assert.Equal((Opened.AddMinutes(60), AttendanceCloseReason.RoleDurationLimit), (byRole.CloseTime!.Value, byRole.Reason!.Value));
        Assert.False(byRole.CanOverrideExistingClose);

        // The role limit falls at 09:00 + 600 min = 19:00, but the working day ends at 18:00
        // (Opened + 9 h), so the earlier work-hours time is chosen.
        var endOfDay = Service(AttendanceDurationLimitMode.CloseOnEndWorkingDay, true)
            .MakeDecision(Attendance(600), null, AttendanceCloseContext.Automatic);
        Assert.Equal((Opened.AddHours(9), AttendanceCloseReason.WorkHoursLimit), (endOfDay.CloseTime!.Value, endOfDay.Reason!.Value));

        // In cut mode with role limits off and a zero role limit, the expected close is one minute
        // after opening.
        var cut = Service(AttendanceDurationLimitMode.CutOnEndWorkingDay, false)
            .MakeDecision(Attendance(0), null, AttendanceCloseContext.Automatic);
        Assert.Equal((Opened.AddMinutes(1), AttendanceCloseReason.WorkHoursLimit), (cut.CloseTime!.Value, cut.Reason!.Value));
    }

    [Fact]
    public void ControllerEventWinsOnlyWhenNotLaterThanTheDuePolicy()
    {
        var service = Service(AttendanceDurationLimitMode.Disabled, true);

        // The event at +30 min comes before the role limit at +60 min, so it wins and may replace
        // an existing close.
        var early = service.MakeDecision(Attendance(60), Opened.AddMinutes(30), AttendanceCloseContext.Controller);
        Assert.Equal((Opened.AddMinutes(30), AttendanceCloseReason.ControllerEvent, true),
            (early.CloseTime!.Value, early.Reason!.Value, early.CanOverrideExistingClose));

        // The event at +5 h is later than the role limit, so the policy time and reason are used
        // and cannot override.
        var late = service.MakeDecision(Attendance(60), Opened.AddHours(5), AttendanceCloseContext.Controller);
        Assert.Equal((Opened.AddMinutes(60), AttendanceCloseReason.RoleDurationLimit, false),
            (late.CloseTime!.Value, late.Reason!.Value, late.CanOverrideExistingClose));

        // A controller event with no time still yields ControllerEvent as the reason.
        Assert.Equal(AttendanceCloseReason.ControllerEvent,
            service.MakeDecision(Attendance(60), null, AttendanceCloseContext.Controller).Reason);
    }

    [Fact]
    public void MobileEventWithoutTimeLosesToTheDuePolicy()
    {
        var service = Service(AttendanceDurationLimitMode.Disabled, true);

        // A mobile event with no time gives way to the role limit that is already due.
        Assert.Equal(AttendanceCloseReason.RoleDurationLimit,
            service.MakeDecision(Attendance(60), null, AttendanceCloseContext.Mobile).Reason);
        Assert.Equal(AttendanceCloseReason.MobileEvent,
            service.MakeDecision(Attendance(60), Opened.AddMinutes(10), AttendanceCloseContext.Mobile).Reason);
        // With a zero role limit no role close is due, so the mobile event stands even without a
        // time.
        Assert.Equal(AttendanceCloseReason.MobileEvent,
            service.MakeDecision(Attendance(0), null, AttendanceCloseContext.Mobile).Reason);
    }
}
