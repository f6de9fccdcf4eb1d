/*
 * Processing state of a queued controller event; Pending is 0 and so is the default.
 */
namespace Biometric.Core.Enums;

public enum ControllerEventStatus
{
    Pending,
    Done,
    Failed
}
