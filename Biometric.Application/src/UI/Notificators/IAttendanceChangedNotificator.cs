/*
 * Contract holding a nullable callback that receives an AttendanceView and the kind of model
 * change.
 */
using Biometric.Application.Requests.Attendances.Request;
using Biometric.Core.Enums;
using System;

namespace Biometric.Application.UI.Notificators
{
    public interface IAttendanceChangedNotificator
    {
        public Action<AttendanceView, ModelChangedEventType>? AttendanceChanged { get; set; }
    }
}
