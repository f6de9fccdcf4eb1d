/*
 * Closes employees' open shifts that AttendanceCache holds: the shift's DateTo is set and sent to
 * the POS server through IikoBiometricApiClient, then the entry is removed from the cache. Two
 * timers drive this. One checks each shift hourly against the hour limit of its employee's role
 * mode, which comes from DataCacheProvider. The other closes all shifts at the configured end of
 * work each day. Start must be called to arm both timers, after a catch-up pass for ends of work
 * that passed while the plug-in was not running.
 */
using System;
using System.Linq;
using System.Threading;
using Biometric.External.ExternalModels;
using Biometric.Front.Cache;
using Biometric.Front.Settings;
using Biometric.Front.WebBiometricApiClient;
using Resto.Front.Api;

namespace Biometric.Front.Services
{
    /// <summary>
    /// Closes open shifts held in AttendanceCache by two rules: a role mode's hour limit, checked hourly,
    /// and the configured end of the working day, checked once a day and once when started.
    /// </summary>
    public class LimitAttendanceDurationService : IDisposable
    {
        /// <summary>
        /// Role-limit timer; it stays idle until Start sets its schedule.
        /// </summary>
        private readonly Timer _timer;
        /// <summary>
        /// End-of-work timer; it also stays idle until Start.
        /// </summary>
        private readonly Timer _workHoursTimer;
        private readonly DataCacheProvider _cacheProvider;
        private readonly IikoBiometricApiClient _iikoBiometricApiClient = new IikoBiometricApiClient();

        public LimitAttendanceDurationService(DataCacheProvider cacheProvider)
        {
            _cacheProvider = cacheProvider;
            // Created with no due time, so neither callback runs before Start calls Change.
            _timer = new Timer(state => CloseAttendancesExceedingRoleLimit());
            _workHoursTimer = new Timer(state => CloseAttendanceByWorkHours());
            PluginContext.Log.Info($"[{nameof(LimitAttendanceDurationService)}] Created");
        }

        public void Start()
        {
            // Runs on the calling thread and has no catch of its own, so an exception here leaves
            // Start before either timer is armed.
            CloseAttendanceByWorkHoursOnPluginStart();
            // The first role check comes one second after Start, then one each hour.
            _timer.Change(TimeSpan.FromSeconds(1), TimeSpan.FromHours(1));

            // Today's end of work, or tomorrow's when it has passed.
            var now = DateTime.Now;
            var endTime = SettingsLoader.Instance.Settings.WorkHoursEndTime;
            var workHoursEnd = new DateTime(now.Year, now.Month, now.Day, endTime.Hour, endTime.Minute, endTime.Second);
            if (workHoursEnd < now)
                workHoursEnd += TimeSpan.FromDays(1);
            // Example: at 22:30 with an end of 21:00, the first run is due in 22 h 30 min
            // (tomorrow at 21:00), then every 24 hours.
            _workHoursTimer.Change(workHoursEnd - now, TimeSpan.FromDays(1));
            PluginContext.Log.Info($"[{nameof(LimitAttendanceDurationService)}:{nameof(Start)}] Next close by work hours at {workHoursEnd}");
        }

        /// <summary>Closes the shifts that ran past the end of work while the plug-in was not running.</summary>
        private void CloseAttendanceByWorkHoursOnPluginStart()
        {
            var settings = SettingsLoader.Instance.Settings;
            if (!settings.UseAttendanceDurationLimitByWorkHours || DateTime.Now < settings.WorkHoursEndTime)
                return;

            var now = DateTime.Now;
            var workHoursEnd = new DateTime(now.Year, now.Month, now.Day, settings.WorkHoursEndTime.Hour, settings.WorkHoursEndTime.Minute, settings.WorkHoursEndTime.Second);
            var workHoursEndYesterday = workHoursEnd - TimeSpan.FromDays(1);
            if (workHoursEndYesterday > settings.WorkHoursEndTime && DateTime.Now < workHoursEnd)
                return;

            // Example: with an end of 21:00 and the current time 22:00, a shift from 15:00
            // yesterday gets yesterday's 21:00 and a shift from 10:00 today gets today's 21:00. A
            // shift started after today's 21:00 stays open.
            foreach (var (attendance, _) in AttendanceCache.Instance.Cache.Items)
            {
                // A shift is cut at the first end of work it crossed.
                if (attendance.DateFrom < workHoursEndYesterday)
                    Close(attendance, workHoursEndYesterday, true);
                else if (attendance.DateFrom < workHoursEnd && DateTime.Now > workHoursEnd)
                    Close(attendance, workHoursEnd, true);
            }
        }

        private void CloseAttendanceByWorkHours()
        {
            try
            {
                var settings = SettingsLoader.Instance.Settings;
                // The timer fires at the end time, and this check lets the close go ahead only at
                // or after that time of day. Every cached shift then ends at the current time.
                if (!settings.UseAttendanceDurationLimitByWorkHours || DateTime.Now.TimeOfDay < settings.WorkHoursEndTime.TimeOfDay)
                    return;
                foreach (var (attendance, _) in AttendanceCache.Instance.Cache.Items)
                    Close(attendance, DateTime.Now, true);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"[{nameof(LimitAttendanceDurationService)}:{nameof(CloseAttendanceByWorkHours)}] Error: {ex}");
            }
        }

        private void CloseAttendancesExceedingRoleLimit()
        {
            try
            {
                foreach (var (attendance, _) in AttendanceCache.Instance.Cache.Items)
                {
                    // A non-GUID EmployeeId throws here, and the catch below then ends the pass
                    // for the remaining shifts too.
                    var user = PluginContext.Operations.TryGetUserById(Guid.Parse(attendance.EmployeeId));
                    // The first role of the employee other than the technical one.
                    var role = user == null ? null : PluginContext.Operations.GetUserRoles(user).FirstOrDefault(r => r.Name != "ACS");
                    // The role mode matches when its ExtId equals the POS role's Id.
                    var roleMode = role == null ? null : _cacheProvider.GetRoles().FirstOrDefault(rm => rm.ExtId == role.Id);
                    // Shifts are skipped when they have no role mode, the limit is off, the limit
                    // is 0 hours, or the shift is still younger than the limit.
                    if (roleMode == null || !roleMode.LimitAttendanceDuration || roleMode.MaxAttendanceDuration == 0
                        || DateTime.Now - attendance.DateFrom < TimeSpan.FromHours(roleMode.MaxAttendanceDuration))
                        continue;
                    // Closed at the start plus the limit, whatever CloseAttendancesAsOpened says.
                    Close(attendance, attendance.DateFrom + TimeSpan.FromHours(roleMode.MaxAttendanceDuration), false);
                }
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"[{nameof(LimitAttendanceDurationService)}:{nameof(CloseAttendancesExceedingRoleLimit)}] Error: {ex}");
            }
        }

        /// <summary>Closes the shift at <paramref name="dateTo"/> and drops it from the cache; with
        /// CloseAttendancesAsOpened set (where <paramref name="mayLeaveOpen"/>) it is only dropped.</summary>
        private void Close(IikoAttendance attendance, DateTime dateTo, bool mayLeaveOpen)
        {
            if (!(mayLeaveOpen && SettingsLoader.Instance.Settings.CloseAttendancesAsOpened))
            {
                attendance.DateTo = dateTo;
                // When the server refuses, the shift stays cached, so the next pass tries to close
                // it again.
                if (!_iikoBiometricApiClient.CloseAttendance(attendance))
                {
                    PluginContext.Log.Error($"[{nameof(LimitAttendanceDurationService)}] Failed to close attendance {attendance.Id} of employee {attendance.EmployeeId}");
                    return;
                }
            }
            // The cache is keyed by the employee's id, which suggests it holds one open shift per
            // employee.
            AttendanceCache.Instance.Cache.Delete(Guid.Parse(attendance.EmployeeId));
            PluginContext.Log.Info($"[{nameof(LimitAttendanceDurationService)}] Attendance of employee {attendance.EmployeeId} from {attendance.DateFrom} closed by its limit");
        }

        public void Dispose()
        {
            // Disposing both timers means no further callbacks are started.
            _timer.Dispose();
            _workHoursTimer.Dispose();
            PluginContext.Log.Info($"[{nameof(LimitAttendanceDurationService)}] Disposed");
        }
    }
}
