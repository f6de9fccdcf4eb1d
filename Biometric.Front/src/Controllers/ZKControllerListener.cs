/*
 * Identifies fingerprints captured by a ZK sensor against the controller's cache DB and raises
 * biometric events for the auth and time-control services. Reconnect attaches OnCapture to the
 * controller's current ZK engine. Each capture is checked against the module list, then matched on
 * a pool thread. A match is resolved through the data cache, first to a fingerprint and then to
 * its owning employee, before EmployeeCardRolled is raised. Dispose detaches the handler.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Biometric.Front.DTOs;
using Resto.Front.Api;
using Biometric.ApiClient.Models;
using Biometric.Front.Cache;
using Biometric.Front.Properties;
using Biometric.Front.Services;

namespace Biometric.Front.Controllers
{
    internal class ZKControllerListener : BaseControllerListener
    {
        private DataCache _dataCache;
        private ZKController _controller;

        public ZKControllerListener(ZKController controller, DataCache cache)
        {
            _controller = controller;
            _dataCache = cache;
            EmployeeCardRolled += BiometricPlugin.FrontAuthService.OnCardRolled;
            EmployeeCardRolled += BiometricPlugin.TimeControlService.OnCardRolled;
            PluginContext.Log.Info("[ZKControllerListener] Configured");
        }

        /// <summary>
        /// Сравнение отпечатка на считывателе с отпечатками в кеш таблице.
        /// </summary>
        /// <param name="ActionResult">Результат сравнения.</param>
        /// <param name="ATemplate">Объект шаблона отпечатка на считывателе.</param>
        private void OnCapture(bool ActionResult, object ATemplate)
        {
            // This runs on the capture callback before any matching, so with a wrong module no
            // identification is attempted at all.
            if (!BiometricPlugin.DeviceModuleIds.Contains(BiometricPlugin.CurrentModuleId))
            {
                PluginContext.Operations.AddWarningMessage(Resources.WrongPluginFp, Resources.ProductName);
                PluginContext.Log.Error(Resources.WrongPluginFp);
                return;
            }

            // Identification and event handling run off the sensor's callback thread, so two quick
            // captures may be processed concurrently.
            Task.Run(() =>
            {
                int Score = 0;
                int pnFPCount = 0;
                // Returns the matched fingerprint id, or -1 when nothing matches, and fills Score
                // and the processed count through the ref arguments.
                var returnedFP = _controller.ZK.IdentificationInFPCacheDB(
                    _controller.ZKDBHandle, ATemplate, ref Score, ref pnFPCount);
                // The score must strictly exceed the threshold; a score equal to Threshold counts
                // as not recognized.
                if (returnedFP != -1 && Score > _controller.ZK.Threshold)
                {
                    // Found fingerprint.
                    PluginContext.Log.Info($"[ZKControllerListener:OnCapture] Score: {Score}. Returned FP: {returnedFP}");
                    // The id from the engine's cache DB must also exist in the data cache;
                    // otherwise the match is logged and dropped.
                    var authorizedFingerprint = _dataCache.Fingerprints.FirstOrDefault(fp => fp.Id == returnedFP);
                    if (authorizedFingerprint == null)
                    {
                        // Not found fingerprint caching in cache.
                        PluginContext.Log.Error("[ZKControllerListener:OnCapture] Failed to get fingerprint in cache");
                        return;
                    }

                    var employee = _dataCache.Employees.FirstOrDefault(e => e.Id == authorizedFingerprint.Owner);
                    if (employee == null)
                    {
                        PluginContext.Log.Error($"[ZKControllerListener:OnCapture] Failed to get employee in cache by owner id {authorizedFingerprint.Owner}");
                        return;
                    }

                    PluginContext.Log.Info($"[ZKControllerListener:OnCapture] Authorized employee card: {employee.Card}, id: {employee.Id}, external id: {employee.ExtId}");

                    var result = new BiometricEventDTO
                    {
                        Employee = employee,
                        BiometricType = BiometricType.Fingerprints,
                        DateTime = DateTime.Now,
                        IsOpenAction = false,
                        Controller = _controller.GetController()
                    };
                    EmployeeCardRolled?.Invoke(result);
                }
                else
                {
                    PluginContext.Log.Warn($"[ZKControllerListener:OnCapture] Score: {Score} is not enough. Looks like {returnedFP} FP. ProcessedFP {pnFPCount} , ATemplate {ATemplate} ");
                    NotificationService.Instance.FingerprintNotRecognizedNotification();
                }
            });
        }

        /// <summary>
        /// Subscribes to the captures of the controller's current engine (it makes a new one on each
        /// synchronization).
        /// </summary>
        public override void Reconnect()
        {
            // With no engine yet, nothing is attached; a later call after the engine exists is
            // needed to start listening.
            if (_controller.ZK == null) return;
            // Removing first keeps repeated calls on the same engine from attaching the handler
            // twice and processing each capture twice.
            _controller.ZK.OnCapture -= OnCapture;
            _controller.ZK.OnCapture += OnCapture;
            PluginContext.Log.Info("[ZKControllerListener] Listening to the sensor");
        }

        public override void Dispose()
        {
            if (_controller.ZK != null) _controller.ZK.OnCapture -= OnCapture;
            PluginContext.Log.Info("[ZKControllerListener] Disposed");
        }
    }
}
