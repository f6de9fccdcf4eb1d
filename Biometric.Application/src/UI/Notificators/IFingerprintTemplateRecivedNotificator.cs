/*
 * Contract holding a nullable callback invoked with a received fingerprint template notification.
 */
using Biometric.Application.Notifications;
using System;

namespace Biometric.Application.UI.Notificators
{
    public interface IFingerprintTemplateRecivedNotificator
    {
        public Action<FingerprintTemplateRecivedNotification>? FingerprintTemplateRecived { get; set; }
    }
}
