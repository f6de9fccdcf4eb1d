/*
 * Notification severity, ordered by value from Information (0) through Warning (1) to Error (2).
 */
namespace Biometric.Core.Enums;

public enum NotificationEventLevel
{
    Information,
    Warning,
    Error,
}
