/*
 * A stored notification: the event type plus an optional employee, controller and extra text,
 * stamped with a DateTime.
 */
using Biometric.Core.Enums;

namespace Biometric.Core.Models;

public class Notification
{
    public int Id { get; set; }
    public Employee? Employee { get; set; }
    public Controller? Controller { get; set; }
    public NotificationEventType EventType { get; set; }
    public DateTime DateTime { get; set; }
    public string? AdditionalMessage { get; set; }
}
