/*
 * Outcome of a close decision: whether, when and why to close, and whether an existing close may
 * be replaced.
 */
using Biometric.Core.Enums;

namespace Biometric.Core.Models;

public class AttendanceCloseDecision
{
    public bool ShouldClose { get; init; }

    public DateTimeOffset? CloseTime { get; init; }

    public AttendanceCloseReason? Reason { get; init; }

    public bool CanOverrideExistingClose { get; init; }
}
