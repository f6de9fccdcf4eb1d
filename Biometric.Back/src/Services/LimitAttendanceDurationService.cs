/*
 * Closes employee attendances held in AttendanceCache through the iiko client, at construction and
 * on two schedules. An hourly thread-pool timer closes attendances longer than the maximum
 * duration set on the biometric server for the employee's role. A daily timer, due at the
 * configured WorkHoursEndTime, closes every cached attendance. The constructor runs a catch-up
 * pass for attendances already past a work-hours end, and neither timer fires until Start is
 * called. An attendance leaves the cache only after its close succeeds, or, in the work-hours
 * passes, when CloseAttendancesAsOpened skips the close.
 */
using System;
using System.Linq;
using System.Threading;
using Biometric.ApiClient;
using Biometric.Back.Cache;
using Biometric.Back.iikoApi;
using Biometric.Back.Settings;
using Biometric.External.ExternalModels;
using Resto.Data;
using Resto.Framework.Data;

namespace Biometric.Back.Services
{
    public class LimitAttendanceDurationService : IDisposable
    {
        /// <summary>
        /// Идентификатор таймера, проверяющего закрытие смен, 
        /// длительностью которых превысили лимит по какой-либо роли из iiko
        /// </summary>
        private readonly Timer _timer;

        /// <summary>
        /// Идентификатор таймера, закрывабщего смены после окончания рабочего времени
        /// </summary>
        private readonly Timer _workHoursTimer;

        /// <summary>
        /// Клиент API
        /// </summary>
        private readonly BiometricApiClient _apiClient;

        /// <summary>
        /// Клиент API для работы с iiko
        /// </summary>
        private IikoBiometricApiClient _iikoBiometricApiClient;

        /// <summary>
        /// Конструктор
        /// </summary>
        public LimitAttendanceDurationService()
        {
            // A Timer built with only a callback has no due time or period, so neither pass runs
            // until Start calls Change. Callbacks run on thread-pool threads, so the hourly and
            // daily passes can overlap.
            _timer = new Timer(state =>
            {
                CloseAttendancesExceedingRoleLimit();
            });

            _workHoursTimer = new Timer(state =>
            {
                CloseAttendanceByWorkHours();
            });

            // Server address, timeout and credentials are read from settings once, here, and used
            // by every later role lookup.
            _apiClient = new BiometricApiClient(SettingsLoader.Instance.ServerAddress,
                SettingsLoader.Instance.Timeout,
                SettingsLoader.Instance.Login,
                SettingsLoader.Instance.Pas);

            _iikoBiometricApiClient = new IikoBiometricApiClient();

            // The catch-up pass runs synchronously before Start and has no try/catch of its own,
            // so an exception from it leaves the constructor.
            CloseAttendanceByWorkHoursOnPluginStart();

            NLogger.Log.Info("[LimitAttendanceDurationService] Created");
        }
        
        /// <summary>
        /// Запуск таймера закрытия смен, превысивших лимит
        /// </summary>
        public void Start()
        {
            //Проверка смен на превышение лимита каждый час
            TimeSpan timerPeriod = TimeSpan.FromHours(1);
            // The first role-limit check runs one second after Start, then once an hour.
            _timer.Change(TimeSpan.FromSeconds(1), timerPeriod);
            NLogger.Log.Info($"[LimitAttendanceDurationService:Start] _timer period is {timerPeriod}");

            //По окончанию рабочего времени, необходимо закрыть все корректные(без лимита) смены
            DateTime now = DateTime.Now;
            var endTime = SettingsLoader.Instance.Settings.WorkHoursEndTime;
            // This is today's date with the configured time of day. For example, with an end of
            // 22:00 and Start called at 23:00, the 22:00 of today has passed, so the next line
            // moves it to 22:00 tomorrow and the timer becomes due in about 23 hours.
            DateTime workHoursEnd = new DateTime(now.Year, now.Month, now.Day, endTime.Hour, endTime.Minute, endTime.Second);
            if (workHoursEnd - DateTime.Now < TimeSpan.Zero)
                workHoursEnd = workHoursEnd + TimeSpan.FromDays(1);

            TimeSpan workHoursTimerPeriod = TimeSpan.FromDays(1);
            // DateTime.Now is read again here, so the due time is a few ticks shorter than the
            // difference checked above. If it is zero, the first pass runs at once.
            _workHoursTimer.Change(workHoursEnd - DateTime.Now, workHoursTimerPeriod);
            NLogger.Log.Info($"[LimitAttendanceDurationService:Start] _workHoursTimer {workHoursEnd}, start via {workHoursEnd - DateTime.Now}, period {workHoursTimerPeriod}");
        }

        /// <summary>
        /// Закрытие смен по логике конца рабочего времени(WorkHoursEndTime)
        /// </summary>
        void CloseAttendanceByWorkHoursOnPluginStart()
        {
            NLogger.Log.Info($"[LimitAttendanceDurationService:CloseAttendanceByWorkHoursOnPluginStart] Verify the attendance and close it if there is a limit...");

            var settings = SettingsLoader.Instance.Settings;

            if (!settings.UseAttendanceDurationLimitByWorkHours)
                return;

            //Обрабатываем только тогда, когда уже конец рабочего времени
            if (DateTime.Now < settings.WorkHoursEndTime)
                return;

            DateTime now = DateTime.Now;
            var endTime = settings.WorkHoursEndTime;
            DateTime workHoursEnd = new DateTime(now.Year, now.Month, now.Day, endTime.Hour, endTime.Minute, endTime.Second);
            // Attendances are split by two boundaries. Those begun before yesterday's end are
            // closed at yesterday's end; those begun before today's end are closed at today's end,
            // once today's end has passed.
            DateTime workHoursEndYesterday = workHoursEnd - TimeSpan.FromDays(1);

            //Может отработать только в режиме сутки-вечер
            if (workHoursEndYesterday > settings.WorkHoursEndTime && DateTime.Now < workHoursEnd)
            {
                return;
            }

            foreach ((IikoAttendance attendance, bool needToClose) in AttendanceCache.Instance.Cache.Items)
            {
                IikoAttendance iikoAttendance = attendance;
                // Guid.Parse throws on a malformed EmployeeId, and nothing in this method catches
                // that.
                User user = EntityManager.INSTANCE.Get<User>(Guid.Parse(iikoAttendance.EmployeeId));
                if (user == null)
                {
                    NLogger.Log.Error(
                        $"[LimitAttendanceDurationService:CloseAttendanceByWorkHoursOnPluginStart] Failed to find user with id {iikoAttendance.EmployeeId}!");
                    // An attendance without a matching user stays in the cache and is met again by
                    // the next pass.
                    continue;
                }


                // Example with an end of 22:00, at 23:00 today: an attendance from 10:00 yesterday
                // gets DateTo 22:00 yesterday, and one from 09:00 today falls to the next branch
                // and gets 22:00 today. One begun at 22:30 today matches neither branch and is
                // left open.
                if (iikoAttendance.DateFrom < workHoursEndYesterday)
                {
                    //Если используется режим закрытия таймшита как "Открытый", то не закрываем, а просто удаляем из кэша
                    if (!settings.CloseAttendancesAsOpened)
                    {
                        iikoAttendance.DateTo = workHoursEndYesterday;
                        var success = _iikoBiometricApiClient.CloseAttendance(iikoAttendance);
                        if (!success)
                        {
                            NLogger.Log.Error(
                                $"[LimitAttendanceDurationService:CloseAttendanceByWorkHoursOnPluginStart] Failed to close attendance for employee {user.Name}!");
                            // After a failed close the entry stays cached, so a later pass tries
                            // it again.
                            continue;
                        }
                    }

                    // The cache is keyed by the employee's Guid, so at most one cached attendance
                    // per employee is removed here.
                    AttendanceCache.Instance.Cache.Delete(Guid.Parse(iikoAttendance.EmployeeId));
                    NLogger.Log.Info(
                        $"[LimitAttendanceDurationService:CloseAttendanceByWorkHoursOnPluginStart] Attendance for employee {user.Name} from {iikoAttendance.DateFrom} was closed due to exceeding the limit!");
                    continue;
                }

                // Attendances begun after today's end are not touched, even though the pass runs
                // later.
                if (iikoAttendance.DateFrom < workHoursEnd && DateTime.Now > workHoursEnd)
                {
                    //Если используется режим закрытия таймшита как "Открытый", то не закрываем, а просто удаляем из кэша
                    if (!settings.CloseAttendancesAsOpened)
                    {
                        iikoAttendance.DateTo = workHoursEnd;
                        var success = _iikoBiometricApiClient.CloseAttendance(iikoAttendance);
                        if (!success)
                        {
                            NLogger.Log.Error(
                                $"[LimitAttendanceDurationService:CloseAttendanceByWorkHoursOnPluginStart] Failed to close attendance for employee {user.Name}!");
                            continue;
                        }
                    }

                    AttendanceCache.Instance.Cache.Delete(Guid.Parse(iikoAttendance.EmployeeId));
                    NLogger.Log.Info(
                        $"[LimitAttendanceDurationService:CloseAttendanceByWorkHoursOnPluginStart] Attendance for employee {user.Name} from {iikoAttendance.DateFrom} was closed due to exceeding the limit!");
                    continue;
                }
            }

            NLogger.Log.Info(
                $"[LimitAttendanceDurationService:CloseAttendanceByWorkHoursOnPluginStart] All attendances was closed!");
        }

        /// <summary>
        /// Закрытие смен по логике конца рабочего времени(WorkHoursEndTime)
        /// </summary>
        public void CloseAttendanceByWorkHours()
        {
            try
            {
                // Runs from the daily timer. The try/catch logs any failure, so an exception does
                // not escape onto the timer's thread-pool thread.
                NLogger.Log.Info(
                    $"[LimitAttendanceDurationService:CloseAttendanceByWorkHours] Verify the attendance and close it if there is a limit...");

                //Если не необходимо ограничивать время смен по конец рабочего времени, то выходим
                if (!SettingsLoader.Instance.Settings.UseAttendanceDurationLimitByWorkHours)
                    return;

                //Обрабатываем только тогда, когда уже конец рабочего времени
                if (DateTime.Now.TimeOfDay < SettingsLoader.Instance.Settings.WorkHoursEndTime.TimeOfDay)
                    return;

                foreach ((IikoAttendance attendance, bool needToClose) in AttendanceCache.Instance.Cache.Items)
                {
                    var iikoAttendance = attendance;
                    var user = EntityManager.INSTANCE.Get<User>(Guid.Parse(iikoAttendance.EmployeeId));
                    if (user == null)
                    {
                        NLogger.Log.Error(
                            $"[LimitAttendanceDurationService:CloseAttendanceByWorkHours] Failed to find user with id {iikoAttendance.EmployeeId}!");
                        continue;
                    }

                    //Если используется режим закрытия таймшита как "Открытый", то не закрываем, а просто удаляем из кэша
                    if (!SettingsLoader.Instance.Settings.CloseAttendancesAsOpened)
                    {
                        // The close time is the moment this pass runs, not the configured end
                        // time, so a late pass records a later DateTo.
                        iikoAttendance.DateTo = DateTime.Now;
                        var success = _iikoBiometricApiClient.CloseAttendance(iikoAttendance);
                        if (!success)
                        {
                            NLogger.Log.Error(
                                $"[LimitAttendanceDurationService:CloseAttendanceByWorkHours] Failed to close attendance for employee {user.Name}!");
                            continue;
                        }
                    }

                    // Removal happens both after a successful close and when
                    // CloseAttendancesAsOpened skipped the call; that employee is then no longer
                    // checked by either timer.
                    AttendanceCache.Instance.Cache.Delete(Guid.Parse(iikoAttendance.EmployeeId));
                    NLogger.Log.Info(
                        $"[LimitAttendanceDurationService:CloseAttendanceByWorkHours] Attendance for employee {user.Name} from {iikoAttendance.DateFrom} was closed due to exceeding the limit!");
                    continue;
                }

                NLogger.Log.Info(
                    $"[LimitAttendanceDurationService:CloseAttendanceByWorkHours] All attendances was closed!");
            }
            catch (Exception ex)
            {
                NLogger.Log.Error(
                    $"[LimitAttendanceDurationService:CloseAttendanceByWorkHours] Error: {ex}");
            }
        }

        /// <summary>
        /// Закрытие смен, длительностью которых превысили лимит по роли
        /// </summary>
        void CloseAttendancesExceedingRoleLimit()
        {
            try
            {
                // Runs hourly. Unlike the work-hours passes, it always calls the iiko close and
                // ignores CloseAttendancesAsOpened.
                NLogger.Log.Info(
                    $"[LimitAttendanceDurationService:CloseAttendancesExceedingRoleLimit] Verify the attendance and close it if there is a limit...");
                // Roles are fetched from the biometric server once per pass and shared by every
                // attendance checked in it.
                var roles = _apiClient.GetRoles();

                foreach ((IikoAttendance attendance, bool needToClose) in AttendanceCache.Instance.Cache.Items)
                {
                    var iikoAttendance = attendance;
                    var user = EntityManager.INSTANCE.Get<User>(Guid.Parse(iikoAttendance.EmployeeId));
                    if (user == null)
                    {
                        NLogger.Log.Error(
                            $"[LimitAttendanceDurationService:CloseAttendancesExceedingRoleLimit] Failed to find user with id {iikoAttendance.EmployeeId}!");
                        continue;
                    }

                    //Первая роль сотрудника, исключая технологическую
                    var userRole = user.Roles.FirstOrDefault(r => r.NameLocal != "ACS");
                    if (userRole == null)
                    {
                        NLogger.Log.Error(
                            $"[LimitAttendanceDurationService:CloseAttendancesExceedingRoleLimit] Failed to find role (except ACS) for employee {user.Name}!");
                        continue;
                    }

                    // The employee's role is matched to the server's role settings by comparing
                    // the server role's ExtId with the local role Id.
                    var roleInApi = roles.FirstOrDefault(rm => rm.ExtId == userRole.Id);
                    if (roleInApi == null)
                    {
                        NLogger.Log.Error(
                            $"[LimitAttendanceDurationService:CloseAttendancesExceedingRoleLimit] Failed to find role mode for employee {user.Name} on biometric server!");
                        continue;
                    }

                    // A role whose limit is switched off, or whose maximum is 0 hours, leaves the
                    // attendance open and only logs a warning.
                    if (!roleInApi.LimitAttendanceDuration || roleInApi.MaxAttendanceDuration == 0)
                    {
                        NLogger.Log.Warn(
                            $"[LimitAttendanceDurationService:CloseAttendancesExceedingRoleLimit] There is no limit on the duration of the attendance for the employee {user.Name}!");
                        continue;
                    }

                    // The comparison is strict, so an attendance that has lasted exactly the
                    // maximum is closed. Example: with a maximum of 12 and DateFrom at 08:00, a
                    // pass at 21:00 sees 13 hours and goes on.
                    if (DateTime.Now - iikoAttendance.DateFrom < TimeSpan.FromHours(roleInApi.MaxAttendanceDuration))
                        continue;

                    // DateTo is set to the moment the limit was reached, not the time of the
                    // check; in the example above that is 20:00, not 21:00.
                    iikoAttendance.DateTo = iikoAttendance.DateFrom + TimeSpan.FromHours(roleInApi.MaxAttendanceDuration);
                    var success = _iikoBiometricApiClient.CloseAttendance(iikoAttendance);
                    if (!success)
                    {
                        NLogger.Log.Error(
                            $"[LimitAttendanceDurationService:CloseAttendancesExceedingRoleLimit] Failed to close attendance for employee {user.Name}!");
                        continue;
                    }

                    AttendanceCache.Instance.Cache.Delete(Guid.Parse(iikoAttendance.EmployeeId));
                    NLogger.Log.Info(
                        $"[LimitAttendanceDurationService:CloseAttendancesExceedingRoleLimit] Attendance for employee {user.Name} from {iikoAttendance.DateFrom} was closed due to exceeding the limit!");
                }
                NLogger.Log.Info($"[LimitAttendanceDurationService:CloseAttendancesExceedingRoleLimit] All attendance is verified!");
            }
            catch (Exception ex)
            {
                NLogger.Log.Error(
                    $"[LimitAttendanceDurationService:CloseAttendancesExceedingRoleLimit] Error: {ex}");
            }
        }

        public void Dispose()
        {
            // Disposing the timers stops further callbacks. A pass already running on a
            // thread-pool thread can still finish.
            _timer.Dispose();
            _workHoursTimer.Dispose();
            NLogger.Log.Info("[LimitAttendanceDurationService] Disposed");
        }
    }
}
