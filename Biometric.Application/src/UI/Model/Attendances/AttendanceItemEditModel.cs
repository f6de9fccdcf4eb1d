/*
 * Holds one attendance for manual editing. The bound save command passes the edited close time to
 * SetCloseTime. SetCloseTime may cap that time by the role's maximum duration, stamps the edit,
 * stores it through the repository, and then waits for the update service to post or patch it.
 * SetAtendance must run before any property or the save command is read, since they all read
 * Attendance.
 */
using Biometric.Application.Interfaces;
using Biometric.Core.Interfaces;
using Biometric.Core.Interfaces.EventProcessors;
using Biometric.Core.Interfaces.Repositories;
using Biometric.Core.Models;
using Biometric.UI.Common;
using Microsoft.Extensions.Logging;
using System;
using System.Windows.Input;

namespace Biometric.Application.UI.Model.Attendances
{
    public class AttendanceItemEditModel
    {
        private readonly ILogger<AttendanceItemEditModel> _logger;
        private readonly IAttendanceRepository _attendanceRepository;
        private readonly IInternalAuthService _authService;
        private readonly ISettingsProvider _settingsProvider;
        private readonly IAttendanceUpdateService _attendanceUpdateService;

        public Attendance Attendance { get; private set; }
        public string EmployeeName => Attendance.Employee.Name;
        public string AttendanceRole => Attendance.Role?.Name;
        public DateTimeOffset OpenTime => Attendance.OpenTime;
        public DateTimeOffset? CloseTime => Attendance.CloseTime;
        /// <summary>
        /// Starts at the local time when the model is built. On save it is converted to
        /// DateTimeOffset with the local offset.
        /// </summary>
        public DateTime EditedCloseTime { get; set; } = DateTime.Now;
        /// <summary>
        /// Each read builds a new command bound to the current EditedCloseTime.
        /// </summary>
        public ICommand SaveCommand => new RelayCommand(_ => SetCloseTime(EditedCloseTime));

        public AttendanceItemEditModel(
            ILogger<AttendanceItemEditModel> logger,
            IAttendanceRepository attendanceRepository,
            IInternalAuthService authService,
            ISettingsProvider settingsProvider,
            IAttendanceUpdateService attendanceUpdateService)
        {
            _logger = logger;
            _attendanceRepository = attendanceRepository;
            _authService = authService;
            _settingsProvider = settingsProvider;
            _attendanceUpdateService = attendanceUpdateService;
        }

        public void SetAtendance(Attendance attendance)
        {
            // Only the first non-null attendance is taken; later calls and nulls are ignored.
            if (attendance == null || Attendance != null) return;
            Attendance = attendance;
        }

        internal void SetCloseTime(DateTimeOffset time)
        {
            var closeTime = time;

            // A duration of zero or less leaves the time uncapped. Example: open at 08:00 with 480
            // minutes gives a limit of 16:00, so 17:30 becomes 16:00 while 15:00 is kept.
            if (_settingsProvider.LimitAttendanceDurationByRoles
                && Attendance.Role != null
                && Attendance.Role.MaxAttendanceDuration > 0)
            {
                var limitedTime = Attendance.OpenTime.AddMinutes(
                    Attendance.Role.MaxAttendanceDuration);

                if (time > limitedTime) closeTime = limitedTime;
            }

            Attendance.CloseTime = closeTime;
            Attendance.IsPushedToAcs = false;
            Attendance.EditTime = DateTime.Now;
            // Stays null when no employee has been authorised.
            Attendance.EditEmployee = _authService.LastAuthorizedEmployee?.InternalId;
            // The store is written before the service call, so this change is kept even if that
            // call throws.
            _attendanceRepository.UpdateAttendance(Attendance);

            _logger.LogInformation($"Attendance {Attendance} was changed manually");
            // Run off the window's dispatcher, which this wait blocks.
            Task.Run(() => _attendanceUpdateService.PostOrPatchAttendanceAsync(Attendance)).GetAwaiter().GetResult();
        }
    }
}
