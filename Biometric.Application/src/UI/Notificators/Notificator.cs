/*
 * Relays two MediatR notifications to callbacks on one shared Notificator instance. The handler
 * converts a changed controller into a ControllerView and passes the fingerprint notification on
 * unchanged. Screen models set the callbacks, and when none is set the notification is dropped.
 */
using Biometric.Application.Notifications;
using Biometric.Application.Requests.Controllers.Request;
using Biometric.Core.Enums;
using MediatR;

namespace Biometric.Application.UI.Notificators
{
    /// <summary>
    /// The screens' notificators: what the app publishes, handed on to the screen models that subscribe.
    /// </summary>
    public sealed class Notificator : IControllerChangedNotificator, IFingerprintTemplateRecivedNotificator
    {
        /// <summary>
        /// Each property holds a single delegate, so assigning with = replaces an earlier
        /// subscriber, while += combines them.
        /// </summary>
        public Action<ControllerView, ModelChangedEventType>? ControllerChanged { get; set; }
        public Action<FingerprintTemplateRecivedNotification>? FingerprintTemplateRecived { get; set; }
    }

    public sealed class NotificatorHandler : INotificationHandler<ControllerChangedNotification>, INotificationHandler<FingerprintTemplateRecivedNotification>
    {
        private readonly Notificator _notificator;

        /// <summary>
        /// The handler must get the same Notificator instance the screens subscribe to, otherwise
        /// their callbacks never run.
        /// </summary>
        public NotificatorHandler(Notificator notificator) => _notificator = notificator;

        public Task Handle(ControllerChangedNotification notification, CancellationToken cancellationToken)
        {
            _notificator.ControllerChanged?.Invoke(ControllerView.From(notification.Controller), notification.EventType);
            return Task.CompletedTask;
        }

        public Task Handle(FingerprintTemplateRecivedNotification notification, CancellationToken cancellationToken)
        {
            _notificator.FingerprintTemplateRecived?.Invoke(notification);
            return Task.CompletedTask;
        }
    }
}
