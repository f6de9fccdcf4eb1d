/*
 * Finds the organization on the biometric server whose external id matches the configured GuidOrg,
 * sets its PluginType from this plugin's module id, and sends the change back. A missing
 * organization or a failed patch is logged and ends the call without throwing.
 */
using Biometric.ApiClient;
using Biometric.Back.Settings;
using System.Linq;

namespace Biometric.Back.Services
{
    /// <summary>
    /// Обновление типа плагина на сервере
    /// </summary>
    public class PluginTypeUpdater
    {
        public void Update()
        {
            var settings = SettingsLoader.Instance.Settings;

            BiometricApiClient apiClient = new BiometricApiClient(settings.ServerAddress,
                settings.Timeout,
                settings.Login,
                settings.Pas);

            var organization = apiClient.GetOrganization().FirstOrDefault(o => o.ExtId == settings.GuidOrg);

            if (organization == null)
            {
                NLogger.Log.Error($"Failed to find organization with external id {settings.GuidOrg} to update plugin type!");
                return;
            }

            // If the module id equals the constant shown, the type becomes 2; every other id gives
            // 1.
            organization.PluginType = (int)BiometricPlugin.ModuleId == 21016318 ? 2 : 1;

            // The organization's server Id, not its external id, addresses the patch.
            var success = apiClient.TryPatchOrganization(organization.Id, organization);

            if (!success)
            {
                NLogger.Log.Error($"Failed to update plugin type for organization with external id {settings.GuidOrg}!");
                return;
            }

            NLogger.Log.Info($"Plugin type was updated for organization with external id {settings.GuidOrg}");
        }
    }
}
