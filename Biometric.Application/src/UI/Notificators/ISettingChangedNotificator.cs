/*
 * Contract holding a nullable callback receiving a SettingView and the kind of model change.
 */
using Biometric.Application.Requests.Settings.Request;
using Biometric.Core.Enums;
using System;

namespace Biometric.Application.UI.Notificators
{
    public interface ISettingChangedNotificator
    {
        public Action<SettingView, ModelChangedEventType>? SettingChanged { get; set; }
    }
}
