/*
 * Holds one event a controller reported, tying controller and employee external ids to an action,
 * a status and its timestamps; new instances start Pending.
 */
using Biometric.Core.Enums;

namespace Biometric.Core.Models;

public class ControllerEvent : AttendanceEvent
{
    public int Id { get; set; }
    public int ControllerExternalId { get; set; }
    public int EmployeeExternalId { get; set; }
    public ControllerEventActionType ActionType { get; set; }
    public ControllerEventStatus Status { get; set; } = ControllerEventStatus.Pending;
    public DateTimeOffset EventTime { get; set; }
    public DateTimeOffset ReceivedAt { get; set; }
    public DateTimeOffset? ProcessedAt { get; set; }
    public int SerialNumber { get; set; }
    public string? RawData { get; set; }
    public bool IsDeleted { get; set; }
    public string? ErrorMessage { get; set; }

    /// <summary>
    /// ReceivedAt is stamped at construction; EventTime is set separately.
    /// </summary>
    public ControllerEvent()
    {
        // DateTimeOffset.Now carries the local machine's offset, so ReceivedAt and EventTime can
        // hold different offsets for the same instant.
        ReceivedAt = DateTimeOffset.Now;
    }

    public override string ToString() => $"Action type: {ActionType}, DateTime: {EventTime}, Controller: {ControllerExternalId}";
}
