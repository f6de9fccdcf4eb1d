/*
 * Sets up Sentry error reporting once and forwards exceptions to it. The static constructor runs
 * on first use of the class. It fetches the organization id with its own API client, then
 * initializes the SDK with the configured key, the file version and an org_id tag. Capture sends
 * one exception and swallows any error raised while reporting.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using Biometric.ApiClient;
using Biometric.ApiClient.Models;
using Biometric.Front.Settings;
using Resto.Front.Api;
using Sentry;

namespace Biometric.Front
{
    class SentryProvider
    {
        static SentryProvider()
        {
            try
            {
            var assembly = Assembly.GetExecutingAssembly();
            var fvi = FileVersionInfo.GetVersionInfo(assembly.Location);
            var bapi = new BiometricApiClient(new Uri(SettingsLoader.Instance.Settings.ServerAddress),
                SettingsLoader.Instance.Settings.Timeout, SettingsLoader.Instance.Settings.Login, SettingsLoader.Instance.Settings.Pas);
            Organization organization = null;
            var organizationId = 0;
            try
            {
                organization = bapi.GetOrganization().FirstOrDefault(o => o.ExtId == SettingsLoader.Instance.Settings.GuidOrg);
                // With no matching organization, organization is null and this throws; the catch
                // keeps organizationId at 0, so the tag becomes "0".
                organizationId = organization.Id;
            }
            catch (Exception)
            {
                PluginContext.Log.Error("[SentryProvider] Failed to collect organization id...");
            }
            // A failure before this call skips initialization entirely; the outer catch only logs
            // it.
            SentrySdk.Init(options =>
            {
                options.Dsn = SettingsLoader.Instance.Settings.SentryKey;
                options.Release = fvi.FileVersion;
                options.DefaultTags.Add("org_id", organizationId.ToString());
                options.Debug = false;
            });
            }
            catch (Exception initException)
            {
                PluginContext.Log.Error($"[SentryProvider] Initialization failed: {initException}");
            }
        }

        public static void Capture(Exception ex)
        {
            try
            {
                // Errors raised while reporting are logged and never reach the exception handlers
                // that call this.
                SentrySdk.CaptureException(ex);
            }
            catch (Exception e)
            {
                PluginContext.Log.Error($"[SentryProvider:Capture] Error: {e}");
            }
        }
    }
}
