/*
 * Drives a ZK fingerprint scanner for the plugin: it starts the sensor engine, makes sure the
 * biometric server has a controller record for this sensor's serial number and host, and loads
 * employees' fingerprint templates from the data cache into the engine's in-memory matching
 * database. The constructor initializes the engine and starts the listener. TrySynchronize then
 * rebuilds the engine, fills a fresh cache database, reconnects the listener and begins capture.
 * The engine, the cache database handle and the matched server controller are shared fields that
 * each reinitialization replaces, and Offscaner or Dispose tears the engine down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Biometric.ApiClient;
using Biometric.ApiClient.Models;
using Biometric.Front.Cache;
using Biometric.Front.DTOs;
using Biometric.Front.Properties;
using Resto.Front.Api;
using ZKFPEngXControl;

namespace Biometric.Front.Controllers
{
    public class ZKController : BaseController
    {
        private ZKFPEngX _ZK = null;
        public ZKFPEngX ZK => _ZK;
        /// <summary>
        /// Stays at its default until TrySynchronize first creates a cache database; InitializeZK
        /// and Offscaner free whatever value it holds.
        /// </summary>
        private int _zkDBHandle;
        public int ZKDBHandle => _zkDBHandle;
        public string SerialNumber => _ZK.SensorSN;

        private SettingsDTO _settings;

        private readonly DataCacheProvider _cacheProvider;

        public ZKController(SettingsDTO settings, DataCacheProvider cacheProvider)
        {
            _settings = settings;
            _cacheProvider = cacheProvider;
            InitializeZK(settings);
            // The listener is built after InitializeZK, so it sees an engine that is either
            // started or null if InitEngine failed.
            Listener = new ZKControllerListener(this, _cacheProvider.Cache);
            ((ZKControllerListener)Listener).Reconnect();
            PluginContext.Log.Info("[ZKController] Created");
        }

        /// <summary>
        /// Получить контроллер ZK
        /// </summary>
        public override Controller GetController() => _controller;

        private Controller _controller;
        private IEnumerable<Controller> _controllers;
        private void InitializeZK(SettingsDTO settings)
        {
            try
            {
                // On a repeat call from TrySynchronize the old engine is stopped in order
                // (capture, cache database, engine) before a new one replaces it; on the
                // constructor's call _ZK is still null and this is skipped.
                if (_ZK != null)
                {
                    _ZK.CancelCapture();
                    _ZK.FreeFPCacheDB(_zkDBHandle);
                    _ZK.EndEngine();
                }
                _ZK = new ZKFPEngX();
                _ZK.FPEngineVersion = "10";
                _ZK.Threshold = _settings.Threshold;
                // A return of 0 means the engine started; any other value shows an error to the
                // user, ends the engine and leaves _ZK null, which TrySynchronize checks before
                // continuing.
                int initEngineVal = _ZK.InitEngine();
                if (initEngineVal != 0)
                {
                    PluginContext.Operations.AddErrorMessage(Resources.FailedFPInit, Resources.ProductName);
                    PluginContext.Log.Error($"[ZKController:InitializeZK] Can't initiate FP engine! Check the fingerprint sensor. InitEngine return is {initEngineVal}");
                    _ZK.EndEngine();
                    _ZK = null;
                    return;
                }

                BiometricApiClient apiClient = new BiometricApiClient(new Uri(settings.ServerAddress), settings.Timeout, settings.Login, settings.Pas);
                _controllers = apiClient.GetControllers().Where(c => c.ControllerModel == ControllerModelEnum.ZKFingerAuto);
                // Each ZKFingerAuto controller's ConnectionProperties is turned into a string and
                // parsed as JSON, and the first whose serial number equals this sensor's is taken,
                // or null if none match.
                Controller zkController = _controllers.FirstOrDefault(c => Newtonsoft.Json.JsonConvert.DeserializeObject<ZKControllerConnectionProperties>(Convert.ToString(c.ConnectionProperties)).SerialNumber == SerialNumber);
                // Guid.Parse throws on a malformed GuidOrg; that exception, like any other here,
                // is only logged by the catch below, leaving the started engine in place with
                // _controller unchanged.
                OrgUnit currentOrgUnit = apiClient.GetOrgUnit().FirstOrDefault(o => o.ExtKey == Guid.Parse(settings.GuidOrg));
                // Registration and patching each catch and log their own errors, so a server
                // failure in one does not stop the other or the lookup that follows.
                ConfigureControllerOnServer(apiClient, zkController, currentOrgUnit);
                PatchControllerConnectionProperties(apiClient, zkController);
                _controller = _controllers.FirstOrDefault(c => Newtonsoft.Json.JsonConvert.DeserializeObject<ZKControllerConnectionProperties>(Convert.ToString(c.ConnectionProperties)).SerialNumber == SerialNumber);

                PluginContext.Log.Info("[ZKController:InitializeZK] FP engine initiated. Sensor SN: " + _ZK.SensorSN);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"[ZKController:InitializeZK] Error: {ex}");
            }
        }

        public override void TrySynchronize()
        {
            PluginContext.Log.Info("[ZKController:TrySynchronize] ZK Sync started!");
            InitializeZK(_settings);
            if (_ZK == null)
            {
                PluginContext.Log.Error("[ZKController:TrySynchronize] FP engine is not initiated, synchronization skipped");
                return;
            }
            // The handle is created after InitializeZK, which frees the previous handle.
            _zkDBHandle = _ZK.CreateFPCacheDB();
            // Only employees not marked deleted are loaded, and an employee with no matching front
            // user or no live fingerprints adds nothing to the cache database.
            var employees = _cacheProvider.GetEmployees().Where(e => !e.IsDeleted);
            foreach (var employee in employees)
            {
                var user = PluginContext.Operations.TryGetUserById(employee.ExtId);
                if (user == null)
                {
                    PluginContext.Log.Error($"[ZKController:TrySynchronize] Employee with Id {employee.ExtId} ({employee.Card}) is not found");
                    continue;
                }
                var fingers = _cacheProvider.GetFingers().Where(f => !f.IsDeleted && f.Owner == employee.Id);
                // Count() runs the filter over GetFingers() again each time it is called, here and
                // in the log line below.
                if (fingers.Count() == 0)
                    continue;
                PluginContext.Log.Info($"[ZKController:TrySynchronize] Pushing {fingers.Count()} fingerprints for employee with card {employee.Card}");
                foreach (var finger in fingers)
                {
                    // A template string containing a space is treated as bad: it is logged and
                    // skipped while the employee's other fingers are still tried.
                    if (finger.Fingerprint.Contains(' '))
                    {
                        PluginContext.Log.Error($"[ZKController:TrySynchronize] Employee with Id {employee.ExtId} ({(user == null ? employee.Card : user.Name)}) has bad fingerprints");
                        continue;
                    }
                    int res;
                    // Any code other than 0 or 1 is logged and the loop continues, so one failed
                    // template does not stop the synchronization.
                    if ((res = _ZK.AddRegTemplateStrToFPCacheDB(_zkDBHandle, finger.Id, finger.Fingerprint)) != 0 && res != 1)//res correct code is 1 when already exist
                    {
                        PluginContext.Log.Error($"[ZKController:TrySynchronize] Failed to add fingerprint with Id {finger.Id} to db! Error code: {res}");
                    }
                }
            }
            ((ZKControllerListener)Listener).Reconnect();
            // Capture starts only after the cache database is filled and the listener reconnected.
            _ZK.BeginCapture();
            PluginContext.Log.Info("[ZKController:TrySynchronize] ZK synchronization complete!");
        }


        /// <summary>
        /// Creates a server controller record only when no existing one matches this serial number.
        /// The new record uses the first zone from the server, the given org unit and this host
        /// name; a null zone or org unit throws, and that, like a failed post, is only logged by
        /// the catch.
        /// </summary>
        private void ConfigureControllerOnServer(BiometricApiClient apiClient, Controller controller, OrgUnit orgUnit)
        {
            try
            {
                if (controller != null)
                {
                    PluginContext.Log.Info("[ZKController:ConfigureControllerOnServer] Controller with serial number " + SerialNumber + " alredy exist");
                    return;
                }
                PluginContext.Log.Info("[ZKController:ConfigureControllerOnServer] Not found any controller with serial number " + SerialNumber);
                var zone = apiClient.GetZone().FirstOrDefault();

                var zkProps = new ZKControllerConnectionProperties()
                {
                    SerialNumber = SerialNumber,
                    ComputerName = Dns.GetHostName()
                };
                var connectionPropsString = Newtonsoft.Json.JsonConvert.SerializeObject(zkProps);

                var controllerToSend = new Controller()
                {
                    Title = $"ZK Fingerprint {Dns.GetHostName()}",
                    Zone = zone.Id,
                    OrgUnit = orgUnit.Id,
                    ControllerId = Guid.Empty,
                    ControllerModel = ControllerModelEnum.ZKFingerAuto,
                    WorkingMode = WorkingMode.AccesControl,
                    ConnectionProperties = connectionPropsString
                };
                bool result = apiClient.TryPostControllers(controllerToSend);
                if (!result)
                {
                    throw new Exception($"Failed to create controller with serial number {zkProps.SerialNumber}");
                }
                PluginContext.Log.Info($"[ZKController:ConfigureControllerOnServer] Created controller with serial number {zkProps.SerialNumber}");
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"[ZKController:ConfigureControllerOnServer] Error: {ex}");
            }
        }

        /// <summary>
        /// When a matching controller is registered under another host name, rewrites its
        /// connection properties with this sensor's serial number and this host name and sends them
        /// with a PUT; a null controller or a matching host name leaves the server untouched.
        /// </summary>
        private void PatchControllerConnectionProperties(BiometricApiClient apiClient, Controller controller)
        {
            try
            {
                if (controller == null)
                {
                    return;
                }
                var zkProps = Newtonsoft.Json.JsonConvert.DeserializeObject<ZKControllerConnectionProperties>(Convert.ToString(controller.ConnectionProperties));
                if (zkProps.ComputerName == Dns.GetHostName())
                {
                    return;
                }
                PluginContext.Log.Warn($"[ZKController:PatchControllerConnectionProperties] Controller ({SerialNumber}) was previously connected to another computer ({zkProps.ComputerName})");
                PluginContext.Log.Info($"[ZKController:PatchControllerConnectionProperties] Updating the connection data...");

                var controllerToSend = controller;
                var zkProps2 = new ZKControllerConnectionProperties()
                {
                    SerialNumber = SerialNumber,
                    ComputerName = Dns.GetHostName()
                };
                var connectionPropsString = Newtonsoft.Json.JsonConvert.SerializeObject(zkProps2);
                controllerToSend.ConnectionProperties = connectionPropsString;
                bool result = apiClient.TryPutControllers(controller.Id, controllerToSend);
                if (!result)
                {
                    throw new Exception($"Failed to update controller ({SerialNumber}) connection properties");
                }
                PluginContext.Log.Info($"[ZKController:PatchControllerConnectionProperties] Controller ({SerialNumber}) connection properties was updated");
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"[ZKController:PatchControllerConnectionProperties] Error: {ex}");
            }
        }

        /// <summary>
        /// Repeats the same teardown order as InitializeZK but leaves _ZK set, so a later call runs
        /// the teardown again.
        /// </summary>
        public void Offscaner()
        {
            if (_ZK != null)
            {
                _ZK.CancelCapture();
                _ZK.FreeFPCacheDB(_zkDBHandle);
                _ZK.EndEngine();
            }
        }

        /// <summary>
        /// The engine is stopped before the listener is disposed.
        /// </summary>
        public override void Dispose()
        {
            Offscaner();
            Listener?.Dispose();
            PluginContext.Log.Info($"[ZKController] Disposed");
        }
    }
}
