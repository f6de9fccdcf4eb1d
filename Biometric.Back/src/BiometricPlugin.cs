/*
 * Back-office navigation-bar plugin entry point, built once by the host. The constructor sets the
 * API client headers and hooks process-exit and exception handlers. It then loads settings,
 * matches the current login to a User, and fills the static UserDepartments list. Next it creates
 * the notification, time-control and attendance-limit services and registers them in
 * _subscriptions. Finally it wires a ScanerWorker from the cached controller title. MenuGroup
 * decides which tabs to show from the user's roles. CloseHandler cancels the shared token,
 * disposes every registered service and then kills the process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Win32;
using Resto.BackApi.Core;
using Resto.BackApi.Core.Plugin;
using Resto.Data;
using Resto.Framework.Data;
using BeOpen.Common.Cache;
using Biometric.ApiClient;
using Biometric.ApiClient.Models;
using Biometric.Back.Helpers;
using Biometric.Back.Services;
using Biometric.Back.Settings;
using Biometric.Back.TimeControl;
using Biometric.Back.Employees;
using Microsoft.CSharp;
using Newtonsoft.Json;

using DepartmentEntity = Resto.Data.DepartmentEntity;
using System.Diagnostics;
using Biometric.Back.Notification;
namespace Biometric.Back
{
    public class BiometricPlugin : INavBarPlugin
    {
        /// <summary>
        /// Static token created by the constructor and cancelled by CloseHandler. Other code can
        /// read it to observe shutdown.
        /// </summary>
        public static CancellationTokenSource CancelTokenSource;

        public static readonly License ModuleId = License.Biometric;
        /// <summary>
        /// Both flags are copied from SettingsLoader in GetSettings and stay false if that read
        /// fails.
        /// </summary>
        private static bool _useAuthUserByFP = false;
        private static bool _isAdmin = false;

        /// <summary>
        /// Ids of the departments resolved for the current user by the constructor. The list stays
        /// empty when no User matches the login.
        /// </summary>
        public static List<Guid> UserDepartments;
        public static bool IsAllDepartments;
        /// <summary>
        /// MenuGroup sets this to true for administrators, and nothing shown here ever sets it back
        /// to false.
        /// </summary>
        public static bool UserIdAdm = false;

        /// <summary>
        /// Stays null unless ConfigureTimeControlService finds a cached controller title that
        /// matches a controller returned by the API.
        /// </summary>
        public static ScanerWorker ScanerWorker;
        public static TimeControlService TimeControlService;

        public static NotificationService NotificationService;

        public static LimitAttendanceDurationService LimitAttendanceDurationService;

        private static Resto.Data.User _user;


        /// <summary>
        /// Disposed in insertion order by CloseHandler: NotificationService, TimeControlService,
        /// LimitAttendanceDurationService, then ScanerWorker if one was configured.
        /// </summary>
        private readonly List<IDisposable> _subscriptions;

        public BiometricPlugin()
        {
            // One catch covers the whole constructor. An exception at any step logs and skips
            // every later step, which can leave later static services null.
            try
            {
                _subscriptions = new List<IDisposable>() ;

                var version = Assembly.GetExecutingAssembly().GetName().Version.ToString();

                NLogger.Log.Info($"{nameof(BiometricPlugin)}: Biometric plugin has started ({version}) with ModuleId {ModuleId}");

                // Replaces the static header dictionary on BiometricApiClient with the server
                // GUID, the CRM id, the plugin version, client type "Back" and ModuleId as its
                // integer value.
                BiometricApiClient.Headers = new Dictionary<string, string>
                {
                    { "DepartmentId", Helper.GetServerGuid() },
                    { "CrmId", Helper.GetCrmId() },
                    { "PluginVersion", Assembly.GetExecutingAssembly().GetName().Version.ToString() },
                    { "ClientType", "Back" },
                    { "ModuleId", ((int)ModuleId).ToString() }
                };

                CancelTokenSource = new CancellationTokenSource();

                // When the process exits, CloseHandler runs to cancel tasks and dispose the
                // services.
                AppDomain.CurrentDomain.ProcessExit += CloseHandler;
                AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
                TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;

                // Settings must be loaded before GetSettings and ConfigureTimeControlService read
                // SettingsLoader.Instance.
                SettingsLoader.Instance.LoadSettings();

                try
                {
                    // Convert.ToBoolean returns false for an unset (null) variable and accepts
                    // "true" in any letter case. Any other text throws, and the empty catch leaves
                    // extended logging off.
                    var isEnableLogging = Convert.ToBoolean(Environment.GetEnvironmentVariable("ENABLE_EXTENDED_BIOMETRIC_LOGGING"));
                    if (isEnableLogging)
                    {
                        BiometricApiClient.MessageNotify += BiometricApiClientLogger;
                    }
                }
                catch(Exception)
                {
                }

                var loginSystemType = OSHelper.Check();
                NLogger.Log.Info($"os {loginSystemType.Value}");
                // Matches the current login to a User entity. If nothing matches, _user is null and
                // the user gets no departments.
                _user =
                EntityManager.INSTANCE.GetAll<Resto.Data.User>().FirstOrDefault(u => u.LoginName == Resto.Data.User.GetCurrentLogin());
                var allDepartments = EntityManager.INSTANCE.GetAll<DepartmentEntity>();
                UserDepartments = new List<Guid>();

                if (_user != null)
                try {
                    // With no linked departments, the text is treated as one department name. If
                    // no department has that exact name, department is null, the Id access throws,
                    // and the catch fallback below runs instead.
                    if (_user.ResponsibilityDepartments.Count == 0)
                    {

                        var department = allDepartments.FirstOrDefault(x => x.Name == _user.ResponsibilityDepartmentsText);
                        UserDepartments.Add(department.Id);

                    }
                    else
                    {


                        // Example: a user linked to departments A and B gets just those two Ids.
                        // An all-departments text adds every department.
                        foreach (var de in allDepartments)
                        {
                                // Takes a department when it is one of the user's responsibility
                                // departments, or when the text is one of the localized "all
                                // departments" values.
                                if (_user.ResponsibilityDepartments.Any(d => d.Id == de.Id) || _user.ResponsibilityDepartmentsText == "Все подразделения" ||
                                _user.ResponsibilityDepartmentsText == "All subdivisions" || _user.ResponsibilityDepartmentsText == "Visi padaliniai")
                            {
                                UserDepartments.Add(de.Id);
                            }
                    }
                    }

                }
                catch (Exception ex)
                {
                    // Fallback for errors in the branch above. It takes each department whose name
                    // appears in the text, or all of them for an all-departments text.
                    foreach (var de in allDepartments)
                    {

                        // A substring match, so the text "Kitchen, Bar" adds both "Kitchen" and
                        // "Bar", plus any department whose name occurs inside that text.
                        if (_user.ResponsibilityDepartmentsText.Contains(de.Name) || _user.ResponsibilityDepartmentsText == "Все подразделения" ||
                            _user.ResponsibilityDepartmentsText == "All subdivisions" || _user.ResponsibilityDepartmentsText == "Visi padaliniai")
                        {
                            UserDepartments.Add(de.Id);
                        }
                    }
                }
                // Runs after LoadSettings so that the two flags reflect the loaded settings.
                GetSettings();

                var user = _user;

                // && binds tighter than ||, so this logs when UseAuthUserByFP is on and either the
                // IsAdmin setting is set or the user is not an administrator. That includes the
                // case where no User matched.
                if (_isAdmin && _useAuthUserByFP || user?.IsAdministrator != true && _useAuthUserByFP)
                {
                    NLogger.Log.Info($"UseAuthUserByFP = {_useAuthUserByFP}");
                }

                LimitAttendanceDurationService = new LimitAttendanceDurationService();

                NotificationService = new NotificationService();
                TimeControlService = new TimeControlService();

                _subscriptions.Add(NotificationService);
                _subscriptions.Add(TimeControlService);
                _subscriptions.Add(LimitAttendanceDurationService);

                var settingsUpdater = new PluginTypeUpdater();
                settingsUpdater.Update();

                // Must follow the creation of TimeControlService, because the scanner's CardRolled
                // event is attached to its handler.
                ConfigureTimeControlService();
                LimitAttendanceDurationService.Start();
                
            }
            catch (Exception ex)
            {
                NLogger.Log.Error($"Error in construction {ex}");
            }
        }

        /// <summary>
        /// Restores the scanner connection from the first cached entry. The entry's text before its
        /// last ';' is the controller title, so "Entrance;x" looks up the controller titled
        /// "Entrance", and an entry must contain at least one ';'. It returns early when the cache
        /// is empty, when the first entry is null or when no controller title matches.
        /// </summary>
        private void ConfigureTimeControlService()
        {

            SerializablePool<string> list = SettingsTimeControlCache.Instance.Cache;
            if (list.List.Count == 0)
            {
                //первый старт системы и старт сервиса ничего не записано в кеш
                return;
            }

            var connectionPropertiesString = list.List.FirstOrDefault();
            if (connectionPropertiesString == null)
            {
                return;
            }

            // Fetches the controller list with the address, timeout and credentials taken from the
            // loaded settings.
            var client = new BiometricApiClient(SettingsLoader.Instance.ServerAddress, SettingsLoader.Instance.Timeout,
                SettingsLoader.Instance.Login, SettingsLoader.Instance.Pas);
            var controllers = client.GetControllers();
            var controller =
                controllers.FirstOrDefault(c => c.Title == connectionPropertiesString.Substring(0, connectionPropertiesString.LastIndexOf(';')));
            if (controller == null)
            {
                return;
            }


            // ConnectionProperties is turned into a string and then parsed as the connection
            // settings for ScanerWorker.
            var connectionProps = JsonConvert.DeserializeObject<HikvisonControllerConnectionProperties>(Convert.ToString(controller.ConnectionProperties));
            ScanerWorker = new ScanerWorker(connectionProps);

            _subscriptions.Add(ScanerWorker);

            // Each card read by the scanner is handed to the time-control service.
            ScanerWorker.CardRolled += TimeControlService.OnCardRolled;

            // Clearing and re-adding leaves the cache holding only the entry that was used,
            // dropping any others.
            SettingsTimeControlCache.Instance.Cache.Clear();
            SettingsTimeControlCache.Instance.Cache.Add(connectionPropertiesString);
        }


        /// <summary>
        /// Copies the two authentication flags. On failure the error is logged and the flags keep
        /// their previous values.
        /// </summary>
        public void GetSettings()
        {
            try
            {
                _useAuthUserByFP = SettingsLoader.Instance.UseAuthUserByFP;
                _isAdmin = SettingsLoader.Instance.IsAdmin;
            }
            catch (Exception ex)
            {
                NLogger.Log.Error($"Error in GetSettings {ex}");
            }
        }

        /// <summary>
        /// Built each time the host reads it, and the user's roles are logged on every read.
        /// Administrators and users with role code "ACS" get all seven tabs. Role "mngrASC" gets
        /// only the time-control tab, and so do all other users, including when no User matched the
        /// login.
        /// </summary>
        public MenuGroup MenuGroup
        {
            get
            {
                var items = new List<BaseMenuItem>();
                
                if (_user != null)
                {
                    foreach (var role in _user.Roles)
                    {
                        NLogger.Log.Info($"User role: {role}, role code: {role.Code}, role name: {role.Name}, role creatiion date: {role.Created}");
                    }
                    NLogger.Log.Info($"User MainRole: {_user.MainRole}, MainRole code: {_user.MainRole?.Code}, MainRole name: {_user.MainRole?.Name}, MainRole creatiion date: {_user.MainRole?.Created}");
                }

                if (_user != null
                    && (_user.IsAdministrator || _user.Roles.Any(r => r.Code == "ACS")))
                {
                    items.Add(new MenuItem(new CoreSettingsTabPage(), "BiometricCoreSettings"));
                    items.Add(new MenuItem(new EmployeesTabPage(), "BiometricPluginEmployees"));
                    items.Add(new MenuItem(new EmployeeTabPage(), "BiometricPluginEmployeesFaceNew"));
                    items.Add(new MenuItem(new Mods.ModsTabPage(), "BiometricPluginMods"));
                    items.Add(new MenuItem(new Controllers.ControllersTabPage(), "BiometricPluginDevices"));
                    items.Add(new MenuItem(new Mods.MonitoringTabPage(), "BiometricPluginMonitoring"));
                    items.Add(new MenuItem(new TimeControlTabPage(), "BiometricTimeControl"));

                    // For administrators, this records admin status in the static UserIdAdm.
                    if (_user.IsAdministrator)
                    {
                        NLogger.Log.Info($"MenuGroup: User has admin privileges");
                        UserIdAdm = true;
                    }

                    NLogger.Log.Info("MenuGroup: Biometric plugin initialized");
                    return new MenuGroup(Properties.Resources.ProductName, items.ToArray(), "LormeDor_Biometric_PluginGroup");
                }

                if (_user != null && _user.Roles.Any(r => r.Code == "mngrASC"))
                {
                    items.Add(new MenuItem(new TimeControlTabPage(), "BiometricTimeControl"));
                    NLogger.Log.Info("MenuGroup: user has privileges to manage attendances");
                    return new MenuGroup(Properties.Resources.ProductName, items.ToArray(), "LormeDor_Biometric_PluginGroup");
                }

                NLogger.Log.Info("MenuGroup: User has no privileges for ACS plugin");

                items.Add(new MenuItem(new TimeControlTabPage(), "BiometricTimeControl"));

                return new MenuGroup(Properties.Resources.ProductName, items.ToArray(), "LormeDor_Biometric_PluginGroup");
            }
        }

        /// <summary>
        /// Adds the server name, server GUID, server address and a type tag to the exception's Data
        /// before sending it to Sentry.
        /// </summary>
        private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            NLogger.Log.Error($"Unobserver exception in task scheduler", e.Exception);
            e.Exception.Data.Add("ServerName", Helper.GetServerName());
            e.Exception.Data.Add("ServerGuid", Helper.GetServerGuid());
            e.Exception.Data.Add("IikoServerAddress", Helper.GetIikoServerAddress());
            e.Exception.Data.Add("ExceptionType", "BackPluginTaskScheduler_UnobservedTaskException");
            SentryProvider.Capture(e.Exception);
        }
        /// <summary>
        /// Handles an unhandled exception in the same way: it logs, adds the server context to the
        /// exception's Data and sends it to Sentry.
        /// </summary>
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            NLogger.Log.Error($"Unhandled exception in app domain", e.ExceptionObject);
            ((Exception)e.ExceptionObject).Data.Add("ServerName", Helper.GetServerName());
            ((Exception)e.ExceptionObject).Data.Add("ServerGuid", Helper.GetServerGuid());
            ((Exception)e.ExceptionObject).Data.Add("IikoServerAddress", Helper.GetIikoServerAddress());
            ((Exception)e.ExceptionObject).Data.Add("ExceptionType", "BackPluginCurrentDomain_UnhandledException");
            SentryProvider.Capture((Exception)e.ExceptionObject);
        }

        /// <summary>
        /// Passes API client messages to the file log. Any message type other than Info or Error
        /// falls through the switch and is not logged.
        /// </summary>
        public static void BiometricApiClientLogger(string logMessage, LogMessageType logMessageType)
        {
            switch (logMessageType)
            {
                case LogMessageType.Info:
                    NLogger.Log.Info(logMessage);
                    break;
                case LogMessageType.Error:
                    NLogger.Log.Error(logMessage);
                    break;
            }
        }

        /// <summary>
        /// The adapter passed in is ignored.
        /// </summary>
        public void SetAdapter(IPluginAdapter adapter)
        {
        }

        /// <summary>
        /// The token is cancelled first so that running tasks see shutdown before their services
        /// are disposed. The process is then killed outright.
        /// </summary>
        public void CloseHandler(object sender, EventArgs e)
        {
            NLogger.Log.Info($"[BiometricPlugin] BackOffice is closed! Canceling all tasks...");
            CancelTokenSource.Cancel();
            foreach (var subscription in _subscriptions)
            {
                subscription.Dispose();
            }


            Process.GetCurrentProcess().Kill();
        }
    }
}
