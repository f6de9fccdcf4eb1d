namespace Biometric.Core.Models;

/// <summary>
/// CountOfSendingAttempts counts the delivery tries made for this entry.
/// </summary>
public class EventLog
{
    public int InternalId { get; set; }
    public int ExternalId { get; set; }
    public string EventType { get; set; } = string.Empty;
    public DateTimeOffset Timestamp { get; set; }
    public int? EmployeeExternalId { get; set; }  // can be null if event is not connected to any employee
    public int? SecondEmployeeExternalId { get; set; }
    public int? ControllerExternalId { get; set; } // Null if event is manual
    public int? AttendanceInternalId { get; set; } // Null if event is not connected to any attendance
    public string? Metadata { get; set; }
    public int CountOfSendingAttempts { get; set; }

    public override string ToString()
    {
        return $"event ({InternalId} : {ExternalId}) of type {EventType}, timestamp {Timestamp}";
    }
}
