/*
 * Contract holding a nullable callback that receives a ControllerView and the kind of model
 * change.
 */
using Biometric.Application.Requests.Controllers.Request;
using Biometric.Core.Enums;
using System;

namespace Biometric.Application.UI.Notificators
{
    public interface IControllerChangedNotificator
    {
        public Action<ControllerView, ModelChangedEventType>? ControllerChanged { get; set; }
    }
}
