/*
 * Decides whether and when to close an attendance by combining the caller's close time and context
 * with settings-driven close policies. Each policy returns a close time that has already passed,
 * or null, and the earliest of these becomes the policy candidate. Manual closes ignore policies,
 * automatic closes use only the candidate, and controller or mobile closes use their own time
 * unless a policy closes earlier. CanOverrideExistingClose is true only when the decision uses the
 * caller's time or now.
 */
using Biometric.Core.Enums;
using Biometric.Core.Interfaces;
using Biometric.Core.Models;

namespace Biometric.Core.Services;

public class AttendanceCloseDecisionService : IAttendanceCloseDecisionService
{
    private readonly ISettingsProvider _settings;
    private readonly IEnumerable<IAttendanceClosePolicy> _policies;

    public AttendanceCloseDecisionService(ISettingsProvider settings, IEnumerable<IAttendanceClosePolicy> policies)
    {
        _settings = settings;
        _policies = policies;
    }

    public AttendanceCloseDecision MakeDecision(Attendance attendance, DateTimeOffset? closeTime, AttendanceCloseContext context)
    {
        
        // Manual closes skip all policies; a missing time defaults to now.
        if (context == AttendanceCloseContext.Manual)
        {
            return new AttendanceCloseDecision
            {
                CanOverrideExistingClose = true,
                CloseTime = closeTime ?? DateTimeOffset.Now,
                Reason = AttendanceCloseReason.ManualEdit,
                ShouldClose = true
            };
        }
        else
        {
            var activePolicies = GetActivePolicies();

            // Each active policy is evaluated once; null results are dropped, and OrderBy puts the
            // earliest close time first.
            var policyResults = activePolicies.Select(p => new
                {
                    Policy = p,
                    CloseTime = p.GetCloseTime(attendance, _settings)
                })
                .Where(r => r.CloseTime.HasValue)
                .OrderBy(r => r.CloseTime)
                .ToList();

            if (context == AttendanceCloseContext.Automatic)
            {
                // No policy has a close time that is due, so automatic processing leaves the
                // attendance open.
                if (!policyResults.Any())
                {
                    return new AttendanceCloseDecision { ShouldClose = false };
                }

                var candidate = policyResults.First();

                return new AttendanceCloseDecision
                {
                    CanOverrideExistingClose = false,
                    CloseTime = candidate.CloseTime,
                    Reason = candidate.Policy.CloseReason,
                    ShouldClose = true
                };
            }
            else if (context == AttendanceCloseContext.Controller)
            {
                var candidate = policyResults.FirstOrDefault();

                // The controller's time wins when there is no candidate, when it is missing (now
                // is used) or when it is not later than the policy time. Example: policy 17:00 and
                // controller 18:30 give 17:00 with the policy's reason.
                if (candidate is null || closeTime is null || closeTime <= candidate.CloseTime)
                {
                    return new AttendanceCloseDecision
                    {
                        CanOverrideExistingClose = true,
                        CloseTime = closeTime != null ? closeTime : DateTimeOffset.Now,
                        Reason = AttendanceCloseReason.ControllerEvent,
                        ShouldClose = true
                    };
                }
                else
                {
                    return new AttendanceCloseDecision
                    {
                        CanOverrideExistingClose = false,
                        CloseTime = candidate.CloseTime,
                        Reason = candidate.Policy.CloseReason,
                        ShouldClose = true
                    };
                }
            }
            else if (context == AttendanceCloseContext.Mobile)
            {
                var candidate = policyResults.FirstOrDefault();

                // Unlike the controller case, && binds before ||, so a missing mobile time with a
                // candidate present picks the policy time; with no candidate it falls back to now.
                if (candidate is null || closeTime is not null && closeTime <= candidate.CloseTime)
                {
                    return new AttendanceCloseDecision
                    {
                        CanOverrideExistingClose = true,
                        CloseTime = closeTime != null ? closeTime : DateTimeOffset.Now,
                        Reason = AttendanceCloseReason.MobileEvent,
                        ShouldClose = true
                    };
                }
                else
                {
                    return new AttendanceCloseDecision
                    {
                        CanOverrideExistingClose = false,
                        CloseTime = candidate.CloseTime,
                        Reason = candidate.Policy!.CloseReason,
                        ShouldClose = true
                    };
                }
            }
            else
            {
                // Any other context never closes.
                return new AttendanceCloseDecision() { ShouldClose = false };
            }
        }
    }

    private IEnumerable<IAttendanceClosePolicy> GetActivePolicies()
    {
        // Read once so every policy is compared against the same mode.
        AttendanceDurationLimitMode mode = _settings.AttendanceDurationLimitMode;

        foreach (var policy in _policies)
        {
            // Role limits are gated by their own setting, whatever the mode. If the mode is also
            // CloseByRole, the same policy is yielded twice with equal times, which leaves the
            // earliest pick unchanged.
            if (policy.Mode == AttendanceDurationLimitMode.CloseByRole && _settings.LimitAttendanceDurationByRoles)
                yield return policy;

            if (policy.Mode == mode)
                yield return policy;
        }
    }
}
