/*
 * Builds a new BiometricApiClient from the loaded settings and finds this organisation by matching
 * GuidOrg against each organisation's ExtId. It then sets PluginType and sends the whole
 * organisation back as a patch. A missing organisation or a rejected patch is only logged; Update
 * returns normally in both cases.
 */
using System;
using System.Linq;
using Biometric.ApiClient;
using Biometric.Front.Settings;
using Resto.Front.Api;

namespace Biometric.Front.Services
{
    /// <summary>
    /// Reports the plug-in's edition to the server as the organisation's plugin type: module 21016318 is
    /// type 2, any other module type 1.
    /// </summary>
    public class PluginTypeUpdater
    {
        public void Update()
        {
            var settings = SettingsLoader.Instance.Settings;
            var apiClient = new BiometricApiClient(new Uri(settings.ServerAddress), settings.Timeout, settings.Login, settings.Pas);
            // Only the first organisation with a matching ExtId is patched; any later duplicates
            // are left unchanged.
            var organization = apiClient.GetOrganization().FirstOrDefault(o => o.ExtId == settings.GuidOrg);
            if (organization == null)
            {
                PluginContext.Log.Error($"[{nameof(PluginTypeUpdater)}] Failed to find organization with external id {settings.GuidOrg} to update plugin type!");
                return;
            }
            organization.PluginType = (int)BiometricPlugin.CurrentModuleId == 21016318 ? 2 : 1;
            if (!apiClient.TryPatchOrganization(organization.Id, organization))
                PluginContext.Log.Error($"[{nameof(PluginTypeUpdater)}] Failed to update plugin type for organization with external id {settings.GuidOrg}!");
            else
                PluginContext.Log.Info($"[{nameof(PluginTypeUpdater)}] Plugin type was updated for organization with external id {settings.GuidOrg}");
        }
    }
}
