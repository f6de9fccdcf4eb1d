/*
 * Turns scanner events into attendance open and close requests. OnCardRolled finds the front user
 * by the event employee's ExtId and attaches a cached role model. It then decides the direction
 * and passes the event to OpenOrCloseAttendance. With a face scanner setting the event carries its
 * own direction; otherwise each card swipe toggles, based on whether an open attendance is held in
 * the shared AttendanceCache. OpenOrCloseAttendance sends open, close or final-create requests
 * through BiometricPlugin.IikoBiometricApiClient. ProcessAttendanceRequestResult then updates the
 * cache and notifies the user, and the outcome is reported through BiometricBiometricApiClient.
 */
using Biometric.ApiClient;
using Biometric.ApiClient.Models;
using Biometric.External;
using Biometric.External.ExternalModels;
using Biometric.Front.Cache;
using Biometric.Front.DTOs;
using Biometric.Front.Settings;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.UI;
using System;
using System.Linq;

namespace Biometric.Front.Services
{
    /// <summary>
    /// Holds only the scanner type and a busy flag; open attendances live in the AttendanceCache
    /// singleton, keyed by user id.
    /// </summary>
    public class TimeControlService : IDisposable
    {
        BiometricType _biometricType;
        /// <summary>
        /// Set while one event is handled and cleared in finally; another event arriving meanwhile
        /// is dropped with a warning unless FaceScannerTimeControl is on.
        /// </summary>
        bool _alredyInUse;       

        public TimeControlService()
        {
            // Either face scanner setting makes events self-describing (Biometric); otherwise
            // direction is inferred from the cache (Card). The type is fixed for the life of the
            // instance.
            _biometricType = Properties.Settings.Default.FaceScannerTimeControl || Properties.Settings.Default.FaceScannerMain ? BiometricType.Biometric : BiometricType.Card;
            _alredyInUse = false;

            PluginContext.Log.Info($"[{nameof(TimeControlService)}] Started with biometric type {_biometricType}");
        }

        public void OnCardRolled(BiometricEventDTO biometricEvent)
        {
            // Events are ignored unless one of the three time-control modes is enabled.
            if (Properties.Settings.Default.TimeControl || Properties.Settings.Default.FaceScannerTimeControl || Properties.Settings.Default.MultiControl)
            {
                try
                {
                    if (_alredyInUse == true && Properties.Settings.Default.FaceScannerTimeControl == false)
                    {
                        PluginContext.Log.Warn($"[{nameof(TimeControlService)}:{nameof(OnCardRolled)}] TimeControl alredy in use!");
                        return;
                    }
                    _alredyInUse = true;

                    // The event employee's ExtId is used as the front user id;
                    // OpenOrCloseAttendance repeats this lookup.
                    IUser iikoEmployee = PluginContext.Operations.TryGetUserById(biometricEvent.Employee.ExtId);

                    if (iikoEmployee == null)
                    {
                        PluginContext.Operations.AddErrorMessage(Properties.Resources.CouldNotFindUser, Properties.Resources.ProductName);

                        PluginContext.Log.Info($"[{nameof(TimeControlService)}:{nameof(OnCardRolled)}] Couldn`t find employe with card {biometricEvent.Employee.Card} and external id {biometricEvent.Employee.ExtId} in iiko");
                        return;
                    }

                    // Roles named ACS are left out before matching role models.
                    var employeeRoles = PluginContext.Operations.GetUserRoles(iikoEmployee).Where(r => r.Name != "ACS");

                    RoleModel employeeRoleModel = null;

                    if (employeeRoles != null && employeeRoles.Count() > 0)
                    {
                        // An empty role cache is only logged; the match below then finds nothing
                        // and RoleMode stays null.
                        if (BiometricPlugin.CacheProvider.GetRoles().Count() == 0)
                        {
                            PluginContext.Log.Error($"[{nameof(FrontAuthSevice)}:{nameof(OnCardRolled)}] Not found any configured role modes! Try to setup role modes in office plugin!");
                        }

                        // Picks the first non-deleted cached role model whose ExtId equals the Id
                        // of any remaining employee role; it travels on the event to
                        // PrepareAttendance, where it may cap the attendance length.
                        employeeRoleModel = BiometricPlugin.CacheProvider.GetRoles().FirstOrDefault(rm => !rm.IsDeleted && employeeRoles.Any(r => r.Id == rm.ExtId));
                        biometricEvent.RoleMode = employeeRoleModel;
                    }

                    // In MultiControl mode, an employee without a role model, or with Main mode,
                    // is stopped here and nothing is sent.
                    if (Properties.Settings.Default.MultiControl)
                    {
                        if (employeeRoleModel == null)
                        {
                            PluginContext.Log.Error($"[{nameof(TimeControlService)}:{nameof(OnCardRolled)}] Not found mode for the employee {iikoEmployee.Name}!");
                            return;
                        }
                        if (employeeRoleModel.Mode == Mode.Main)
                        {
                            PluginContext.Log.Info($"[{nameof(TimeControlService)}:{nameof(OnCardRolled)}] It is not possible to use TimeControl, the Main mode is set for the employee {iikoEmployee.Name}");
                            return;
                        }
                    }

                    bool isNeedToOpenAtendance = false;
                    // Whether an attendance is open is judged only from the local cache.
                    bool isAttendanceInCache = AttendanceCache.Instance.Cache.Contains(iikoEmployee.Id);

                    if (_biometricType == BiometricType.Biometric)
                    {
                        // A biometric event without a direction throws; the catch below logs it
                        // and nothing is sent.
                        if (!biometricEvent.IsOpenAction.HasValue) throw new Exception("Attendance event action not specified");

                        isNeedToOpenAtendance = biometricEvent.IsOpenAction.Value;
                    }
                    if (_biometricType == BiometricType.Card)
                    {
                        // A card swipe opens when nothing is cached and closes otherwise. The
                        // choice is written back because PrepareAttendance reads
                        // IsOpenAction.Value.
                        isNeedToOpenAtendance = !isAttendanceInCache;
                        biometricEvent.IsOpenAction = isNeedToOpenAtendance;
                    }

                    OpenOrCloseAttendance(isNeedToOpenAtendance, isAttendanceInCache, biometricEvent);
                }
                catch (Exception e)
                {
                    PluginContext.Log.Error($"[{nameof(TimeControlService)}:{nameof(OnCardRolled)}] Error: {e}");

                    SentryProvider.Capture(e);
                }
                finally
                {
                    // Cleared on every path, including early returns and exceptions, so one
                    // failure cannot block later events.
                    _alredyInUse = false;
                }
            }
        }

        /// <summary>
        /// Maps (open wanted, open cached): (true,false) opens; (false,true) closes; (true,true)
        /// closes the stale one a minute before the event and then opens a new one; (false,false)
        /// only notifies that it is already closed. One result event is sent per call.
        /// </summary>
        private void OpenOrCloseAttendance(bool isNeedToOpenAttendance, bool isAttendanceInCache, BiometricEventDTO biometricEvent)
        {
            PluginContext.Operations.AddNotificationMessage(Biometric.Front.Properties.Resources.AttendanceSend, Biometric.Front.Properties.Resources.ProductName, TimeSpan.FromSeconds(5));

            IikoAttendance attendance;
            Tuple<IikoAttendance, bool> attendanceFromCache;
            IUser employee = PluginContext.Operations.TryGetUserById(biometricEvent.Employee.ExtId);

            // Item1 is the cached attendance. When Item2 is false, the close branches send
            // CreateAttendanceFinal instead of CloseAttendance. Entries written by
            // ProcessAttendanceRequestResult always store true.
            AttendanceCache.Instance.Cache.TryGetById(employee.Id, out attendanceFromCache);

            bool success = false;
            // Stays Failed for the already-closed branch, since success remains false there.
            BiometricEventType result = BiometricEventType.Failed;

            try
            {
                // Если приход - открываем аттенданс в iiko
                if (isNeedToOpenAttendance == true && isAttendanceInCache == false)
                {
                    result = BiometricEventType.Open;

                    attendance = PrepareAttendance(biometricEvent);

                    success = BiometricPlugin.IikoBiometricApiClient.OpenAttendance(attendance, out var responseAttendance);

                    // The attendance returned by the server is what gets cached, and its Id is
                    // what a later close reuses.
                    ProcessAttendanceRequestResult(success, true, employee, responseAttendance);
                }
                // Если уход - закрываем аттенданс в iiko
                else if (isNeedToOpenAttendance == false && isAttendanceInCache == true)
                {
                    result = BiometricEventType.Close;

                    // Built from the cached attendance, so the close keeps its Id and DateFrom.
                    attendance = PrepareAttendance(biometricEvent, attendanceFromCache.Item1);

                    // Если аттенданс был не закрыт, то создаём новый закрытый аттенданс со временем входа и выхода
                    if (attendanceFromCache.Item2 == false)
                    {
                        success = BiometricPlugin.IikoBiometricApiClient.CreateAttendanceFinal(attendance);

                        ProcessAttendanceRequestResult(success, false, employee, attendance);
                    }
                    // Обычное закрытие аттенданса
                    else
                    {
                        success = BiometricPlugin.IikoBiometricApiClient.CloseAttendance(attendance);

                        ProcessAttendanceRequestResult(success, false, employee, attendance);
                    }
                }
                else if(isNeedToOpenAttendance == true && isAttendanceInCache == true)
                {
                    result = BiometricEventType.Close;
                    // Закрываем незакрытый аттенданс

                    var closeEvent = new BiometricEventDTO { Employee = biometricEvent.Employee, RoleMode = biometricEvent.RoleMode };
                    closeEvent.IsOpenAction = false;
                    // The stale attendance ends one minute before the new event; an event at 9:00
                    // closes it at 8:59.
                    closeEvent.DateTime = biometricEvent.DateTime - TimeSpan.FromMinutes(1);

                    attendance = PrepareAttendance(closeEvent, attendanceFromCache.Item1);

                    if (attendanceFromCache.Item2 == false)
                    {
                        success = BiometricPlugin.IikoBiometricApiClient.CreateAttendanceFinal(attendance);

                        ProcessAttendanceRequestResult(success, false, employee, attendance);
                    }
                    else
                    {
                        success = BiometricPlugin.IikoBiometricApiClient.CloseAttendance(attendance);

                        ProcessAttendanceRequestResult(success, false, employee, attendance);
                    }


                    // The reported result comes from the reopen alone, so a failed close followed
                    // by a successful open reports Open.
                    result = BiometricEventType.Open;
                    // Открываем новый аттенданс
                    attendance = PrepareAttendance(biometricEvent);

                    success = BiometricPlugin.IikoBiometricApiClient.OpenAttendance(attendance, out var responseAttendance);

                    ProcessAttendanceRequestResult(success, true, employee, responseAttendance);
                }
                else if(isNeedToOpenAttendance == false && isAttendanceInCache == false)
                {
                    // Аттенданс уже закрыт

                    PluginContext.Log.Error($"[{nameof(TimeControlService)}:{nameof(OpenOrCloseAttendance)}] Attendance for employee " + employee.Name + " alredy closed!");

                    NotificationService.Instance.TimeControlNotification(AttendanceRequestStatus.AlredyClosed, employee.Name, string.Empty);
                }

                // An unsuccessful request turns the reported type into Failed.
                result = success == true ? result : BiometricEventType.Failed;
                BiometricBiometricApiClient.Instance.SendEvent(biometricEvent, result);
            }
            catch (Exception e)
            {
                // Exceptions still report the event, always as Failed, before logging and
                // notifying.
                BiometricBiometricApiClient.Instance.SendEvent(biometricEvent, BiometricEventType.Failed);
                
                PluginContext.Log.Error($"[{nameof(TimeControlService)}:{nameof(OpenOrCloseAttendance)}] Error: {e}");

                SentryProvider.Capture(e);

                NotificationService.Instance.TimeControlNotification(AttendanceRequestStatus.UnknownError, employee.Name, string.Empty);
            }
        }

        private IikoAttendance PrepareAttendance(BiometricEventDTO biometricEvent, IikoAttendance attendanceFromCache = null)
        {
            IikoAttendance result = new IikoAttendance();

            result.EmployeeId = biometricEvent.Employee.ExtId.ToString();
            // IsOpenAction must already be set: OnCardRolled sets it or throws, and the
            // stale-close event sets it to false.
            result.Comment = biometricEvent.IsOpenAction.Value == true ? "Opened with Biometric" : "Closed with Biometric";
            result.DepartmentId = GetDepartmentIdForAttendance(biometricEvent.Employee);

            if (biometricEvent.IsOpenAction.Value == true)
            {
                // A new attendance starts with DateTo equal to DateFrom; the close supplies the
                // real end.
                result.DateFrom = biometricEvent.DateTime;
                result.DateTo = result.DateFrom;
            }
            // Пытаемся закрыть аттенданс (dateTo заполняется временем выхода сотрудника)
            else
            {
                if(attendanceFromCache != null)
                {
                    result.Id = attendanceFromCache.Id;
                }

                result.DateTo = biometricEvent.DateTime;

                // Without a cached attendance, the close has zero length and starts and ends at
                // the event time.
                if (attendanceFromCache == null)
                {
                    result.DateFrom = result.DateTo;
                }
                else
                {
                    result.DateFrom = attendanceFromCache.DateFrom;
                }

                // With a limiting role mode and a nonzero hour count, DateTo is capped. For a
                // 12-hour limit, a start at 8:00 and an exit at 22:00 give DateTo 20:00.
                if(biometricEvent.RoleMode != null && biometricEvent.RoleMode.LimitAttendanceDuration == true && biometricEvent.RoleMode.MaxAttendanceDuration != 0)
                {
                    if(result.DateTo > result.DateFrom + TimeSpan.FromHours(biometricEvent.RoleMode.MaxAttendanceDuration))
                    {
                        result.DateTo = result.DateFrom + TimeSpan.FromHours(biometricEvent.RoleMode.MaxAttendanceDuration);
                    }
                }
            }

            return result;
        }

        private string GetDepartmentIdForAttendance(Employee employee)
        {
            // The host restaurant's department is the fallback on every path that finds no
            // preferred department.
            string currentDepartmentId = PluginContext.Operations.GetHostRestaurant().DepartmentId.ToString();
            string result = currentDepartmentId;

            try
            {
                var corporateItemDtoes = BiometricPlugin.IikoBiometricApiClient.GetDepartments();
                var mainXml = BiometricPlugin.IikoBiometricApiClient.GetEmployees();

                // Both lists are fetched on every call, and the employee is matched by comparing
                // ids as strings.
                var employeFromRms = mainXml.Employees.Employee.FirstOrDefault(emp => emp.Id == employee.ExtId.ToString());

                if (employeFromRms != null && employeFromRms.PreferredDepartmentCode != null)
                {
                    // The preferred code is compared with each department code as a string; an
                    // exception anywhere in this lookup falls back to the current department
                    // through the catch.
                    var department = corporateItemDtoes.CorporateItemDto.FirstOrDefault(dep => dep.Code.ToString() == employeFromRms.PreferredDepartmentCode);

                    result = department.Id;
                    PluginContext.Log.Info($"[{nameof(TimeControlService)}:{nameof(GetDepartmentIdForAttendance)}] Default department id collected: " + result);
                }
                else
                {
                    result = currentDepartmentId;
                    PluginContext.Log.Info($"[{nameof(TimeControlService)}:{nameof(GetDepartmentIdForAttendance)}] No default department specified, using current department...");
                }
            }
            catch (Exception)
            {
                result = currentDepartmentId;
                PluginContext.Log.Warn($"[{nameof(TimeControlService)}:{nameof(GetDepartmentIdForAttendance)}] Failed to get employee default depatment, using current department...");
            }

            return result;
        }

        /// <summary>
        /// A successful open stores the attendance and a successful close removes it, while
        /// failures leave the cache alone. Each case shows its own notification, and exceptions
        /// here are only logged.
        /// </summary>
        private void ProcessAttendanceRequestResult(bool result, bool isOpenAction, IUser user, IikoAttendance attendance)
        {
            try
            {
                if (isOpenAction == true && result == true)
                {
                    PluginContext.Log.Info($"[{nameof(TimeControlService)}:{nameof(ProcessAttendanceRequestResult)}] Attendance was opened for employee " + user.Name);

                    // AddOrUpdate replaces any entry already held for this user.
                    AttendanceCache.Instance.Cache.AddOrUpdate(user.Id, new Tuple<IikoAttendance, bool>(attendance, result));

                    PluginContext.Log.Info($"[{nameof(TimeControlService)}:{nameof(ProcessAttendanceRequestResult)}] Attendance added in cache");

                    NotificationService.Instance.TimeControlNotification(AttendanceRequestStatus.Opened, user.Name, attendance.DateFrom.ToString());
                }
                else if (isOpenAction == true && result == false)
                {
                    PluginContext.Log.Error($"[{nameof(TimeControlService)}:{nameof(ProcessAttendanceRequestResult)}] Attendance was not opened for user " + user.Name);

                    NotificationService.Instance.TimeControlNotification(AttendanceRequestStatus.NotOpened, user.Name, attendance.DateFrom.ToString());
                }
                else if (isOpenAction == false && result == true)
                {
                    PluginContext.Log.Info($"[{nameof(TimeControlService)}:{nameof(ProcessAttendanceRequestResult)}] Attendance was closed for employee " + user.Name);

                    AttendanceCache.Instance.Cache.Delete(user.Id);

                    PluginContext.Log.Info($"[{nameof(TimeControlService)}:{nameof(ProcessAttendanceRequestResult)}] Attendance removed from cache");


                    NotificationService.Instance.TimeControlNotification(AttendanceRequestStatus.Closed, user.Name, attendance.DateFrom.ToString());
                }
                else if (isOpenAction == false && result == false)
                {
                    PluginContext.Log.Error($"[{nameof(TimeControlService)}:{nameof(ProcessAttendanceRequestResult)}] Attendance was not closed for user " + user.Name);

                    NotificationService.Instance.TimeControlNotification(AttendanceRequestStatus.NotClosed, user.Name, attendance.DateFrom.ToString());
                }

            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"[{nameof(TimeControlService)}:{nameof(ProcessAttendanceRequestResult)}] Error: {e}");
            }

        }

        /// <summary>
        /// There is nothing to release; the method only logs.
        /// </summary>
        public void Dispose()
        {
            PluginContext.Log.Info($"[{nameof(TimeControlService)}] Disposed");
        }
    }
}
