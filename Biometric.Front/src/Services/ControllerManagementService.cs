/*
 * Builds the list of biometric controllers the plugin works with, then passes synchronization and
 * disposal on to each of them. Configure must run first. It reads connection settings from the
 * SettingsLoader singleton, resolves the organization and org unit on the biometric server, and
 * keeps that unit's controller records. Local flags then choose either a single ZKController or
 * the network controllers whose IP equals the configured scanner address. TrySynchronize and
 * Dispose then loop over the resulting Controllers list.
 */
using Biometric.ApiClient;
using Biometric.ApiClient.Models;
using Biometric.Front.Cache;
using Biometric.Front.Controllers;
using Biometric.Front.DTOs;
using Biometric.Front.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api;

namespace Biometric.Front.Services
{
    public class ControllerManagementService : IDisposable
    {
        public List<BaseController> Controllers { get; set; }

        public ControllerManagementService(DataCacheProvider cacheProvider)
        {
            _cacheProvider = cacheProvider;
        }

        /// <summary>
        /// Начальная конфигурация при запуске плагина, получение/создание контроллеров
        /// </summary>
        public void Configure()
        {
            // The list is rebuilt on each call, so the count check at the end reflects only this
            // run.
            Controllers = new List<BaseController>();

            var client = new BiometricApiClient(new Uri(SettingsLoader.Instance.Settings.ServerAddress),
                                    SettingsLoader.Instance.Settings.Timeout,
                                    SettingsLoader.Instance.Settings.Login, SettingsLoader.Instance.Settings.Pas);
            // The organization is matched by its external id against GuidOrg from the loaded
            // settings. The org unit is the first one that belongs to that organization.
            var organizationId = client.GetOrganization().FirstOrDefault(o => o.ExtId == SettingsLoader.Instance.Settings.GuidOrg).Id;
            _orgUnit = client.GetOrgUnit().FirstOrDefault(o => o.Org == organizationId);

            //Фильтрую контроллеры по организации
            _controllers = client.GetControllers().Where(c => c.OrgUnit == _orgUnit.Id);

            // The fingerprint flags take precedence. If any of them is set, the face scanner flags
            // are ignored, and one ZKController is built from settings rather than from a server
            // record.
            if (Biometric.Front.Properties.Settings.Default.FingerMain || Biometric.Front.Properties.Settings.Default.TimeControl
                || Biometric.Front.Properties.Settings.Default.MultiControl)
            {
                var controller = new ZKController(SettingsLoader.Instance.Settings, _cacheProvider);
                Controllers.Add(controller);

                PluginContext.Log.Info("[ControllerManagementService] USB controller configured");
            }
            else if (Biometric.Front.Properties.Settings.Default.FaceScannerMain || Biometric.Front.Properties.Settings.Default.FaceScannerTimeControl)
            {
                // The server records are narrowed to the network model. Their ConnectionProperties
                // are converted to a string and deserialized as JSON to read the IP.
                _controllers = _controllers.Where(c => c.ControllerModel == ControllerModelEnum.HikvisionNetwork);

                foreach (var controller in _controllers)
                {
                    HikvisonControllerConnectionProperties buff = Newtonsoft.Json.JsonConvert.DeserializeObject<HikvisonControllerConnectionProperties>(Convert.ToString(controller.ConnectionProperties));
                    // The IPs are compared by exact string equality. If two records carry the
                    // configured IP, two controllers are added; a record with any other IP is
                    // skipped.
                    if (buff.Ip != Biometric.Front.Properties.Settings.Default.ScannerIp)
                    {
                       continue;
                    }
                    Controllers.Add(new HikvisionController(controller, _cacheProvider));

                    PluginContext.Log.Info($"[ControllerManagementService] Network controller with ip {buff.Ip} configured");
                }
            }
            else
                throw new Exception($"Controller type not specified in plugin configuration!");

            // An empty result is only logged here; TrySynchronize throws later in that case.
            if (Controllers.Count() == 0)
                PluginContext.Log.Error($"[ControllerManagementService] Not found any configured controller!");
            else
                PluginContext.Log.Info("[ControllerManagementService] Configured");
        }

        /// <summary>
        /// Синхронизация базы сотрудников со всеми контроллерами
        /// </summary>
        public void TrySynchronize()
        {
            // This throws when Configure has not run or found no controller, before any controller
            // is touched.
            if (Controllers == null || Controllers.Count() == 0)
                throw new Exception("Not found any created controller!");

            foreach (var controller in Controllers)
            {
                controller.TrySynchronize();
            }
        }

        public void Dispose()
        {
            // Controllers is null if Configure never ran.
            foreach (var controller in Controllers ?? new List<BaseController>())
            {
                controller.Dispose();
            }

            PluginContext.Log.Info("[ControllerManagementService] Disposed");
        }

        private DataCacheProvider _cacheProvider;

        /// <summary>
        /// This is a deferred query over the fetched records, filtered by org unit and narrowed
        /// again in the face scanner branch.
        /// </summary>
        private IEnumerable<Controller> _controllers;
        private OrgUnit _orgUnit;
    }
}
