/*
 * Holds one attendance, which can be set only once; later calls and nulls are ignored. Dispose
 * does nothing.
 */
using Biometric.Core.Models;
using System;

namespace Biometric.Application.UI.Model.Attendances
{
    public class AttendanceItemModel : PropertyChangedNotificator, IDisposable
    {
        public Attendance Attendance { get; private set; }

        internal void SetAttendance(Attendance attendance)
        {
            if (attendance == null || Attendance != null) return;
            Attendance = attendance;
        }

        public void Dispose()
        {
        }
    }
}
