/*
 * Contract holding a nullable callback invoked with each received NotificationView.
 */
using Biometric.Application.Requests.Notifications.Request;
using System;

namespace Biometric.Application.UI.Notificators
{
    public interface INotificationRecivedNotificator
    {
        public Action<NotificationView>? NotificationRecived { get; set; }
    }
}
