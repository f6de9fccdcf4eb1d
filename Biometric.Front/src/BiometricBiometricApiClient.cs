/*
 * Sends biometric events from the front terminal to the biometric server through a
 * BiometricApiClient. Configure builds the client from SettingsLoader settings and looks up the
 * organization id once; SendEvent then reuses both for each event, so Configure must run first.
 * The client and OrganizationId are static, so every instance shares them, including the singleton
 * behind Instance and the one the plugin creates. Dispose drops the shared client, after which
 * SendEvent fails and only logs.
 */
using System;
using System.Linq;
using Biometric.ApiClient;
using Biometric.ApiClient.Models;
using Biometric.Front.DTOs;
using Biometric.Front.Settings;
using Resto.Front.Api;

namespace Biometric.Front
{
    public class BiometricBiometricApiClient : IDisposable
    {
        private static readonly BiometricBiometricApiClient _instance;
        private static BiometricApiClient _apiClient;
        public static BiometricBiometricApiClient Instance => _instance;
        public static int OrganizationId;

        /// <summary>
        /// Runs once, the first time the type is touched, and creates the singleton that Instance
        /// returns.
        /// </summary>
        static BiometricBiometricApiClient()
        {
            _instance = new BiometricBiometricApiClient();
            PluginContext.Log.Info($"[BiometricBiometricApiClient] Created");
        }

        public void Configure()
        {
            try
            {
                _apiClient = new BiometricApiClient(new Uri(SettingsLoader.Instance.Settings.ServerAddress),
                    SettingsLoader.Instance.Settings.Timeout, SettingsLoader.Instance.Settings.Login, SettingsLoader.Instance.Settings.Pas);
                PluginContext.Log.Info(
                    $@"[BiometricBiometricApiClient] {new Uri(SettingsLoader.Instance.Settings.ServerAddress)}, {SettingsLoader.Instance.Settings.Timeout}, {SettingsLoader.Instance.Settings.Login}, ***");

                // If no organization's ExtId matches GuidOrg, FirstOrDefault yields null and
                // reading Id throws; the catch below logs it and OrganizationId keeps its earlier
                // value, which is 0 at start.
                OrganizationId = _apiClient.GetOrganization().FirstOrDefault(o => o.ExtId == SettingsLoader.Instance.Settings.GuidOrg).Id;
                PluginContext.Log.Info($"[BiometricBiometricApiClient] Configured");
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"[BiometricBiometricApiClient:SendEvent] Failed to configure: {e}");
            }
        }

        public void SendEvent(BiometricEventDTO biometricEvent, BiometricEventType eventType)
        {
            try
            {
                var logevnt = new BiometricEvent
                {
                    OwnerId = biometricEvent.Employee.Id,
                    OrganizationId = OrganizationId,
                    EventType = eventType,
                    BiometricType = biometricEvent.BiometricType,
                    ControllerId = biometricEvent.Controller.Id
                };
                // Errors are caught and logged, never rethrown to the caller, including a null
                // client before Configure or after Dispose.
                _apiClient.TryPostEvent(logevnt);
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"[BiometricBiometricApiClient:SendEvent] Failed to send event: {e}");
            }
        }

        public void Dispose()
        {
            _apiClient = null;
            PluginContext.Log.Info($"[BiometricBiometricApiClient] Disposed");
        }
    }
}
