/*
 * Entry point the Resto front host constructs to load the biometric plugin. The constructor checks
 * the config file and creates the shared services in static fields so other code can reach them.
 * It records every disposable in one list, adds menu buttons according to the control modes the
 * settings enable, and then hands start-up to PluginBuilder. The menu handlers do nothing until
 * PluginBuilder sets IsStarted. Unhandled domain exceptions and unobserved task exceptions get
 * terminal details attached and are sent to Sentry, and Dispose releases the list in the order
 * items were added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Biometric.ApiClient;
using Biometric.ApiClient.Models;
using Biometric.Front.Cache;
using Biometric.Front.Services;
using Biometric.Front.WebBiometricApiClient;
using Biometric.Front.WPF;
using BeOpen.Front.UI;
using Biometric.Front.Helpers;
using Biometric.Front.Properties;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.UI;

namespace Biometric.Front
{
    [PluginLicenseModuleId(36050118)]
    public class BiometricPlugin : IFrontPlugin, IDisposable
    {
        public static readonly License CurrentModuleId = License.IntegrationFrontOfficeIdentificationBiometric;
        public static readonly List<License> FaceModuleIds = new List<License> { License.IntegrationFrontOfficeIdentificationBiometric, License.IntegrationFrontOfficeIdentificationSeventhSense };
        public static readonly List<License> DeviceModuleIds = new List<License> { License.IntegrationFrontOfficeIdentificationSeventhSense, License.IntegrationFrontOfficeIdentificationUproxy, License.IntegrationFrontOfficeIdentificationBiometric };
        public static DataCacheProvider CacheProvider;
        public static ControllerManagementService ControllerManagementService;
        public static SynchronizationService SynchronizationService;
        public static FrontAuthSevice FrontAuthService;
        public static TimeControlService TimeControlService;
        public static LimitAttendanceDurationService LimitAttendanceDurationService;
        public static BiometricBiometricApiClient BiometricBiometricApiClient;
        public static IikoBiometricApiClient IikoBiometricApiClient;
        /// <summary>
        /// False until PluginBuilder.Build completes every start-up step; each menu handler returns
        /// at once while it is false.
        /// </summary>
        public static bool IsStarted;
        /// <summary>
        /// Everything the plugin must release on unload; Dispose walks it in insertion order.
        /// </summary>
        private readonly List<IDisposable> _subscriptions = new List<IDisposable>();

        public BiometricPlugin()
        {
            IsStarted = false;
            // Set before any Resources text is read, so this log line and all later messages use
            // the terminal's culture.
            Resources.Culture = PluginContext.Operations.GetHostTerminalSettings().Culture;
            PluginContext.Log.Info($"[BiometricPlugin] Current Culture {Resources.Culture}");
            // Hooked early, so later unhandled or unobserved exceptions are reported through the
            // two handlers at the bottom of the class.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            System.Threading.Tasks.TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
            // A static header set assigned to BiometricApiClient. It is built from the host
            // restaurant ids, this assembly's version, a fixed client type and the numeric value
            // of CurrentModuleId.
            BiometricApiClient.Headers = new Dictionary<string, string>
            {
                { "DepartmentId", PluginContext.Operations.GetHostRestaurant().DepartmentId.ToString() },
                { "CrmId", PluginContext.Operations.GetHostRestaurant().CrmId.ToString() },
                { "PluginVersion", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString() },
                { "ClientType", "Front" },
                { "ModuleId", ((int)CurrentModuleId).ToString() }
            };
            try
            {
                // Extended logging turns on only when the variable parses as true. An unset
                // variable gives null, which Convert.ToBoolean turns into false. Text such as
                // "yes" throws FormatException, which the empty catch swallows, leaving logging
                // off.
                if (Convert.ToBoolean(Environment.GetEnvironmentVariable("ENABLE_EXTENDED_BIOMETRIC_LOGGING"))) BiometricApiClient.MessageNotify += BiometricApiClientLogger;
            }
            catch (Exception) { }
            
            // Throws when the config file is missing or lacks a required setting, which aborts
            // this constructor before any service or button exists.
            ConfigValidator.Validate();

            CacheProvider = new DataCacheProvider();
            FrontAuthService = new FrontAuthSevice();
            TimeControlService = new TimeControlService();
            ControllerManagementService = new ControllerManagementService(CacheProvider);
            SynchronizationService = new SynchronizationService();
            LimitAttendanceDurationService = new LimitAttendanceDurationService(CacheProvider);
            BiometricBiometricApiClient = new BiometricBiometricApiClient();
            IikoBiometricApiClient = new IikoBiometricApiClient();


            // The order of these Add calls is the order Dispose releases them in.
            _subscriptions.Add(NotificationService.Instance);
            _subscriptions.Add(AttendanceCache.Instance);
            _subscriptions.Add(IikoBiometricApiClient);
            _subscriptions.Add(BiometricBiometricApiClient);
            _subscriptions.Add(CacheProvider);
            _subscriptions.Add(FrontAuthService);
            _subscriptions.Add(TimeControlService);
            _subscriptions.Add(ControllerManagementService);
            _subscriptions.Add(SynchronizationService);
            _subscriptions.Add(LimitAttendanceDurationService);            
            _subscriptions.Add(IikoBiometricApiClient);


            // The attendance button and its cache updater exist only when at least one
            // time-control mode is enabled.
            if (Properties.Settings.Default.TimeControl || Properties.Settings.Default.MultiControl ||
                Properties.Settings.Default.FaceScannerTimeControl)
            {
                _subscriptions.Add(PluginContext.Operations.AddButtonToPluginsMenu(Resources.CloseOpenAttendance, OpenAttendanceEmployees));
                _subscriptions.Add(AttendanceCacheUpdateService.Instance);
            }

            // Fingerprint-related modes get the registration button plus diagnostic log lines
            // about the OS type, the device DLLs and the COM objects; those results are only
            // logged.
            if (Properties.Settings.Default.FingerMain || Properties.Settings.Default.TimeControl || Properties.Settings.Default.MultiControl)
            {
                _subscriptions.Add(PluginContext.Operations.AddButtonToPluginsMenu(Resources.RegEmp, UiRegEmployees));
                PluginContext.Log.Info($"[BiometricPlugin] System type: {OSHelper.Check()}");
                var dll = new Dll();
                PluginContext.Log.Info($"[BiometricPlugin] dll: {dll.СheckZKOnline()}, {dll.СheckZKOnline_ocx()}, {dll.СheckZKFPEngX_Control()}, {dll.СheckZKOnline_key()}");
                var proc = new ComProcessor();
                PluginContext.Log.Info($"[BiometricPlugin] IsComExist: {proc.IsComObjectsExist}");
                PluginContext.Log.Info($"[BiometricPlugin] IsZKObjects: {proc.IsZKObjects()}");
            }

            _subscriptions.Add(PluginContext.Operations.AddButtonToPluginsMenu(Resources.SyncDevices, StartSynchronization));
            PluginContext.Log.Info($"[BiometricPlugin] {Resources.PluginVers} {System.Reflection.Assembly.GetExecutingAssembly().GetName().Version} {Resources.Started}");
            // Build runs the start-up steps now and schedules its own retries if one fails, so the
            // constructor returns even when the plugin has not started yet.
            var builder = new PluginBuilder();
            builder.Build();
        }

        private void OpenAttendanceEmployees((IViewManager, IReceiptPrinter) obj)
        {            
            if (!IsStarted) return;
            var user = PluginContext.Operations.GetCurrentUser();
            var roles = PluginContext.Operations.GetUserRoles(user);
            // Users holding either the ACS or the mngrASC role may open the attendance list;
            // anyone else gets a terminal warning and a log entry.
            if (!roles.Any(r => r.Name == "ACS") && !roles.Any(r => r.Name == "mngrASC"))
            {
                PluginContext.Log.Warn($"[BiometricPlugin:OpenAttendanceEmployees] User {user.Name} doesn`t have ACS or mngrASC role. Operation not allowed!");
                PluginContext.Operations.AddWarningMessage(Resources.ErrorRole, Resources.ProductName);
            }
            else
            {
                // The cache refresh runs on the calling thread before the window is created inside
                // the dispatcher callback.
                AttendanceCacheUpdateService.Instance.UpdateClosedAttendanceInCache();
                UiDispatcher.DispatcherCallback(() =>
                {
                    var openedAttendanceWpf = new OpenedAttendanceWPF();
                    openedAttendanceWpf.Show();
                });
            }
        }

        private void UiRegEmployees((IViewManager, IReceiptPrinter) obj)
        {
            if (!IsStarted) return;
            var user = PluginContext.Operations.GetCurrentUser();
            var roles = PluginContext.Operations.GetUserRoles(user);
            // Registration accepts only the ACS role, unlike the attendance list.
            if (!roles.Any(r => r.Name == "ACS"))
            {
                PluginContext.Log.Warn($"[BiometricPlugin:UiRegEmployees] User {user.Name} doesn`t have ACS role. Registration not allowed!");
                PluginContext.Operations.AddWarningMessage(Resources.ErrorRole, Resources.ProductName);
            }
            else
            UiDispatcher.DispatcherCallback(() =>
            {
                // The view manager from the button callback is passed to the search window, and
                // ShowDialog keeps that window modal until it closes.
                var searchUserWpf = new SearchUserWPF(obj.Item1);
                searchUserWpf.ShowDialog();
            });
        }

        private void StartSynchronization((IViewManager, IReceiptPrinter) obj)
        {
            if (!IsStarted) return;
            SynchronizationService.StartSynchronization();
        }

        private static void BiometricApiClientLogger(string logMessage, LogMessageType logMessageType)
        {
            // Only Info and Error messages reach the host log; any other LogMessageType is
            // dropped.
            switch (logMessageType)
            {
                case LogMessageType.Info:
                    PluginContext.Log.Info(logMessage);
                    break;
                case LogMessageType.Error:
                    PluginContext.Log.Error(logMessage);
                    break;
            }
        }

        private void TaskScheduler_UnobservedTaskException(object sender,
            System.Threading.Tasks.UnobservedTaskExceptionEventArgs e)
        {
            PluginContext.Log.Error($"Unobserver exception in task scheduler", e.Exception);
            // Company and terminal-group details are added to the exception's Data before capture,
            // so the Sentry event carries them.
            e.Exception.Data.Add("CompanyName", PluginContext.Operations.GetHostRestaurant().CompanyName);
            e.Exception.Data.Add("TerminalsGroupName", PluginContext.Operations.GetHostTerminalsGroup().Name);
            e.Exception.Data.Add("TerminalsGroupID", PluginContext.Operations.GetHostTerminalsGroup().Id);
            e.Exception.Data.Add("ExceptionType", "TaskScheduler_UnobservedTaskException");
            // The first Capture call also triggers SentryProvider's one-time initialization.
            SentryProvider.Capture(e.Exception);
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // Same steps as the task handler, with ExceptionObject cast to Exception each time;
            // only the ExceptionType value differs.
            PluginContext.Log.Error($"Unhandled exception in app domain", (Exception)e.ExceptionObject);
            ((Exception)e.ExceptionObject).Data.Add("CompanyName",
                PluginContext.Operations.GetHostRestaurant().CompanyName);
            ((Exception)e.ExceptionObject).Data.Add("TerminalsGroupName",
                PluginContext.Operations.GetHostTerminalsGroup().Name);
            ((Exception)e.ExceptionObject).Data.Add("TerminalsGroupID",
                PluginContext.Operations.GetHostTerminalsGroup().Id);
            ((Exception)e.ExceptionObject).Data.Add("ExceptionType", "CurrentDomain_UnhandledException");
            SentryProvider.Capture((Exception)e.ExceptionObject);
        }

        /// <summary>
        /// An exception from one item stops the loop and leaves the items after it undisposed.
        /// </summary>
        public void Dispose()
        {
            foreach (var item in _subscriptions)
            {
                item.Dispose();
            }
        }
    }
}
