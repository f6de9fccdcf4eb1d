/*
 * Contract holding a nullable callback receiving a LicenseView and the kind of model change.
 */
using Biometric.Application.Requests.Licenses.Request;
using Biometric.Core.Enums;
using System;

namespace Biometric.Application.UI.Notificators
{
    public interface ILicenseChangedNotificator
    {
        public Action<LicenseView, ModelChangedEventType>? LicenseChanged { get; set; }
    }
}
