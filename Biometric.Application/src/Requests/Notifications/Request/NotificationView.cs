using Biometric.Core.Enums;

namespace Biometric.Application.Requests.Notifications.Request
{
    /// <summary>
    /// A notification as a screen shows it (the payload of INotificationRecivedNotificator).
    /// </summary>
    public class NotificationView
    {
        public NotificationEventType EventType { get; set; }
        public DateTime DateTime { get; set; }
        public string? AdditionalMessage { get; set; }
    }
}
