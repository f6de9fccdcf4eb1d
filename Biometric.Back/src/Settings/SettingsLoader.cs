using System;
using System.Linq;
using Biometric.ApiClient;
using Biometric.Back.Helpers;
using Newtonsoft.Json;

namespace Biometric.Back.Settings
{
    /// <summary>
    /// Loads and saves the settings the biometric server keeps for this POS server: the JSON in
    /// the server record of the organisation whose external id is this POS server's id. Until
    /// they load (the server not registered, or not reachable), Settings is null and the
    /// properties give empty values.
    /// </summary>
    public class SettingsLoader
    {
        public static SettingsLoader Instance { get; } = new SettingsLoader();

        public SettingsData Settings { get; private set; }

        /// <summary>
        /// The biometric server, as the plug-in's configuration names it.
        /// </summary>
        public Uri ServerAddress => new Uri(Properties.Settings.Default.BiometricServerAddress);

        public int Timeout => Settings?.Timeout ?? 0;
        public string Login => Settings?.Login;
        public string Pas => Settings?.Pas;
        public string GuidOrg => Settings?.GuidOrg;
        public string UserName => Settings?.UserName;
        public string Password => Settings?.Password;
        public string Chain => Settings?.Chain;
        public string IikoServerAddress => Settings?.IikoServerAddress;
        public bool TimeControlCheck => Settings?.TimeControlCheck ?? false;
        public bool UseAuthUserByFP => Settings?.UseAuthUserByFP ?? false;
        public bool IsAdmin => Settings?.IsAdmin ?? false;

        /// <summary>
        /// On failure the settings loaded before, if any, stay.
        /// </summary>
        public void LoadSettings()
        {
            try
            {
                var client = new BiometricApiClient(ServerAddress, 30000, "<login>", "<password>");
                var server = FindServer(client, out var organizationExtId);
                var settings = JsonConvert.DeserializeObject<SettingsData>(server.PluginSettings);
                // The organisation is the one found here, whatever the stored copy says.
                settings.GuidOrg = organizationExtId;
                Settings = settings;
                NLogger.Log.Info($"[SettingsLoader:LoadSettings] Settings loaded for organization {organizationExtId}");
            }
            catch (Exception ex)
            {
                NLogger.Log.Error($"[SettingsLoader:LoadSettings] Error: {ex}");
            }
        }

        public bool TrySaveSettingsToAcs(SettingsData settings)
        {
            try
            {
                var client = new BiometricApiClient(ServerAddress, 30000, "<login>", "<password>");
                var server = FindServer(client, out _);
                server.PluginSettings = JsonConvert.SerializeObject(settings);
                return client.TryPatchServer(server.Id, server);
            }
            catch (Exception ex)
            {
                NLogger.Log.Error($"[SettingsLoader:TrySaveSettingsToAcs] Error: {ex}");
                return false;
            }
        }

        private static ApiClient.Models.Server FindServer(BiometricApiClient client, out string organizationExtId)
        {
            var guid = Helper.GetServerGuid();
            var organization = client.GetOrganization().First(o => o.ExtId == guid);
            organizationExtId = organization.ExtId;
            return client.GetServer().First(s => s.Org == organization.Id);
        }
    }
}
