/*
 * Removes attendance entries from the local attendance cache once the RMS reports them closed. One
 * lazily created instance is reached through Instance. UpdateClosedAttendanceInCache walks the
 * cached entries and asks the biometric API client for each employee's attendances over the cached
 * date range. When a matching closed record comes back, it deletes that employee's cache entry.
 */
using Biometric.Front.Cache;
using Resto.Front.Api;
using System;
using System.Linq;

namespace Biometric.Front.Services
{
    /// <summary>
    /// Сервис, который удаляет из кэша смены(attendance), уже закрытые в RMS
    /// </summary>
    public class AttendanceCacheUpdateService : IDisposable
    {
        private static AttendanceCacheUpdateService _instance;
        /// <summary>
        /// The constructor is private, so this getter is the only way to get the service; it
        /// creates the instance on first read.
        /// </summary>
        public static AttendanceCacheUpdateService Instance
        {
            get
            {
                if (_instance == null) _instance = new AttendanceCacheUpdateService();
                return _instance;
            }
        }

        AttendanceCacheUpdateService()
        {
            PluginContext.Log.Info($"[{nameof(AttendanceCacheUpdateService)}] Created");
        }

        public void UpdateClosedAttendanceInCache()
        {
            try
            {
                var attendanceIds = AttendanceCache.Instance.Cache.Items.Select(a => a.Item1.Id);
                foreach (var attendanceId in attendanceIds)
                {
                    // Only ids were projected above, so the full cached tuple is looked up again
                    // by id.
                    var attendance = AttendanceCache.Instance.Cache.Items.FirstOrDefault(a => a.Item1.Id == attendanceId);
                    // The employee is used only in log text through ?., so an unknown user is
                    // still checked; a malformed EmployeeId makes Guid.Parse throw, which ends the
                    // whole pass.
                    var employee = PluginContext.Operations.TryGetUserById(Guid.Parse(attendance.Item1.EmployeeId));

                    PluginContext.Log.Info($"[{nameof(AttendanceCacheUpdateService)}:{nameof(UpdateClosedAttendanceInCache)}] Trying to get attendance list from RMS for employee {employee?.Name}");
                    // Dates are sent as day strings, so the time of day is dropped and the query
                    // covers whole days.
                    var attendances = BiometricPlugin.IikoBiometricApiClient.GetAttendancesByUserId(Guid.Parse(attendance.Item1.EmployeeId), attendance.Item1.DateFrom.ToString("yyyy-MM-dd"), attendance.Item1.DateTo.ToString("yyyy-MM-dd"));
                    if (attendances == null)
                    {
                        // This throw is caught below, so every entry after this one waits for the
                        // next call.
                        throw new Exception($"Failed to get attendance list from RMS for employee {employee?.Name}");
                    }

                    // The RMS attendance counts as closed only if it spans more than one minute:
                    // 09:00 to 09:00:30 stays cached, while 09:00 to 17:00 is removed.
                    var rmsAttendance = attendances.Items.FirstOrDefault(a => a.Id == attendance.Item1.Id && (a.DateTo - a.DateFrom) > TimeSpan.FromMinutes(1));
                    if (rmsAttendance != null)
                    {
                        PluginContext.Log.Info($"[{nameof(AttendanceCacheUpdateService)}:{nameof(UpdateClosedAttendanceInCache)}] Attendance {attendanceId} for employee {employee?.Name} already closed in iiko. Remove it from cache.");
                        // The cache is keyed by the employee's Guid, not by the attendance Id.
                        AttendanceCache.Instance.Cache.Delete(Guid.Parse(attendance.Item1.EmployeeId));
                    }
                }
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"[{nameof(AttendanceCacheUpdateService)}:{nameof(UpdateClosedAttendanceInCache)}] Error: {ex}");
            }
        }

        public void Dispose()
        {
            // Dispose only logs, because the service holds no resources.
            PluginContext.Log.Info($"[{nameof(AttendanceCacheUpdateService)}] Disposed");
        }
    }
}
