/*
 * Handles an employee card swipe by finding the matching user, picking their role and then opening
 * or closing a shift attendance through the iiko client. Open attendances are kept in
 * AttendanceCache under the user id, so whether the cache holds an entry decides between open,
 * close, close-then-open, or a notice that nothing is open. The role mode fetched in OnCardRolled
 * is stored in a field and read later by CloseAttendance to cap the shift length. Every outcome is
 * both logged and shown to the user through the plugin's notification service.
 */
using System;
using System.Linq;
using Biometric.Back.Cache;
using Biometric.Back.iikoApi;
using Biometric.Back.Properties;
using Biometric.ApiClient;
using Biometric.Back.Settings;
using Biometric.External.ExternalModels;
using static Biometric.Back.NLogger;
using Resto.Data;
using Resto.Framework.Data;
using System.Collections.Generic;
using Biometric.ApiClient.Models;
using Biometric.DeviceClient;

namespace Biometric.Back.TimeControl
{
    public class TimeControlService : IDisposable
    {
        /// <summary>
        /// Overwritten on each swipe, so it holds the role of the most recent card owner;
        /// CloseAttendance relies on it being set earlier in the same OnCardRolled call.
        /// </summary>
        private RoleModel roleMode;
        public TimeControlService()
        {
            Log.Info("[TimeControlService] Started");
        }

        /// <summary>
        /// Picks one of four branches from the action flag and whether the cache holds an
        /// attendance for the user; any exception is caught and logged here, so the caller never
        /// sees a failure.
        /// </summary>
        public void OnCardRolled(string card, bool isOpenAction)
        {
            Log.Info($"[TimeControlService:OnCardRolled] Card rolled {card} with action type {isOpenAction}");

            try
            {
                // The first user wins who is not deleted, not a plugin user, has a non-empty code,
                // is an employee and whose card slip equals the swiped value.
                User user = EntityManager.INSTANCE.GetAll<User>()
                    .FirstOrDefault(u => !u.Deleted && !u.PluginUser && u.Code != string.Empty && u.Employee && u.AuthCard.Slip == card);
                if (user == null)
                {
                    Log.Error("[TimeControlService:OnCardRolled] Failed to find user with card " + card);
                    BiometricPlugin.NotificationService.Notify("Failed to find user with card " + card);
                    return;
                }
                var client = new BiometricApiClient(SettingsLoader.Instance.ServerAddress, SettingsLoader.Instance.Timeout, SettingsLoader.Instance.Login, SettingsLoader.Instance.Pas);
                List<RoleModel> roleModes = client.GetRoles(false);
                // The role is taken from the user's first role not named "ACS". If the user has no
                // such role, no role mode is found and the shift has no duration cap. This must run
                // before CloseAttendance, which reads the field for the duration cap.
                roleMode = roleModes.FirstOrDefault(rm => rm.ExtId == user.Roles.FirstOrDefault(r => r.NameLocal != "ACS")?.Id);
                // The tuple's Item1 is the attendance the server returned when it was opened; a
                // true result means the user currently has a cached open attendance.
                var cacheAnswer = AttendanceCache.Instance.Cache.TryGetById(user.Id, out Tuple<IikoAttendance, bool> attendanceCache);
                var iikoBiometricApiClient = new IikoBiometricApiClient();
                string orgId = SettingsLoader.Instance.GuidOrg;
                // The organisation from settings is the default; a preferred department with a
                // non-empty id takes its place.
                if (user.PreferredDepartment.IdOrDefault() != Guid.Empty)
                {
                    orgId = user.PreferredDepartment.Id.ToString();
                }
                // An open swipe while an attendance is cached first closes the old one, then opens
                // a new one whose cache entry replaces the old entry.
                if (isOpenAction & cacheAnswer)
                {
                    Log.Info("[TimeControlService:OnCardRolled] Attendance alredy opened");
                    CloseAttendance(iikoBiometricApiClient, user, attendanceCache.Item1);
                    OpenAttendance(iikoBiometricApiClient, user, orgId);
                }
                else if (isOpenAction && !cacheAnswer)
                {
                    OpenAttendance(iikoBiometricApiClient, user, orgId);
                }
                else if (!isOpenAction & cacheAnswer)
                {
                    CloseAttendance(iikoBiometricApiClient, user, attendanceCache.Item1);
                }
                else if (!isOpenAction && !cacheAnswer)
                {
                    Log.Error("[TimeControlService:OpenAttendance] Attendance alredy closed for user " + user.NameLocal + " with card " + user.AuthCard.Slip);
                    BiometricPlugin.NotificationService.Notify(Resources.AttendanceAlreadyClose);
                }
            }
            catch (Exception e)
            {
                Log.Info($"[TimeControlService:OnCardRolled] Error: {e}");
            }
        }

        /// <summary>
        /// Both dates start at the current time; on success the attendance returned by the server
        /// is cached with a true flag, and a failure leaves the cache unchanged.
        /// </summary>
        private void OpenAttendance(IikoBiometricApiClient client, User user, string departmentId)
        {
            IikoAttendance IikoAttendance = new IikoAttendance
            {
                DateFrom = DateTime.Now,
                DateTo = DateTime.Now,
                EmployeeId = user.Id.ToString(),
                Comment = "Opened with Biometric",
                DepartmentId = departmentId,
            };
            bool output = client.OpenAttendance(IikoAttendance, out var attendance, true);
            if (output)
            {
                AttendanceCache.Instance.Cache.AddOrUpdate(user.Id, new Tuple<IikoAttendance, bool>(attendance, output));
                Log.Info("[TimeControlService:OpenAttendance] Attendance was opened for user " + user.NameLocal + " with card " + user.AuthCard.Slip);
                BiometricPlugin.NotificationService.Notify(Resources.OpenedAttendanceText);
            }
            else
            {
                Log.Error("[TimeControlService:OpenAttendance] Attendance was not opened for user " + user.NameLocal + " with card " + user.AuthCard.Slip);
                BiometricPlugin.NotificationService.Notify(Resources.FailOpenedAttendanceText);
            }
        }

        /// <summary>
        /// Ends the attendance now, but caps its length when the role limits duration: with a
        /// 12-hour maximum, a shift opened at 08:00 and closed at 09:00 the next day (25 h) is
        /// stored as ending at 20:00. The cache entry is removed only when the server confirms, so
        /// a failed close stays cached for the next swipe.
        /// </summary>
        private void CloseAttendance(IikoBiometricApiClient client, User user, IikoAttendance attendanceFromCache)
        {
            attendanceFromCache.DateTo = DateTime.Now;
            attendanceFromCache.Comment = "Closeed with Biometric";
            if (roleMode != null && !roleMode.IsDeleted && roleMode.LimitAttendanceDuration && roleMode.MaxAttendanceDuration != 0 && (attendanceFromCache.DateTo - attendanceFromCache.DateFrom > TimeSpan.FromHours(roleMode.MaxAttendanceDuration)))
            {
                attendanceFromCache.DateTo = attendanceFromCache.DateFrom + TimeSpan.FromHours(roleMode.MaxAttendanceDuration);
            }
            bool closed = client.CloseAttendance(attendanceFromCache, true);
            if (closed)
            {
                AttendanceCache.Instance.Cache.Delete(user.Id);
                Log.Info("[TimeControlService:OpenAttendance] Attendance was closed for user " + user.NameLocal + " with card " + user.AuthCard.Slip);
                BiometricPlugin.NotificationService.Notify(Resources.AttendanceClosed);
            }
            else
            {
                Log.Error("[TimeControlService:OpenAttendance] Attendance was not closed for user " + user.NameLocal + " with card " + user.AuthCard.Slip);
                BiometricPlugin.NotificationService.Notify(Resources.FailClosedAttendanceText);
            }
        }

        public void Dispose()
        {
            Log.Info("[TimeControlService] Disposed");
        }
    }
}
