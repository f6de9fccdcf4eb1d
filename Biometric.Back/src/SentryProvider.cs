using Biometric.ApiClient;
using Biometric.Back.Settings;
using Sentry;
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace Biometric.Back
{
    /// <summary>
    /// Static Sentry wrapper. The static constructor runs before the first Capture call. It looks
    /// up the organization whose ExtId equals the GuidOrg setting, then starts Sentry with the DSN
    /// from settings, the assembly's file version as the release, and an org_id tag. Failures are
    /// logged, and Capture never throws.
    /// </summary>
    internal static class SentryProvider
    {
        static SentryProvider()
        {
            try
            {
            var assebly = Assembly.GetExecutingAssembly();
            var fvi = FileVersionInfo.GetVersionInfo(assebly.Location);

            var client = new BiometricApiClient(SettingsLoader.Instance.Settings.ServerAddress, SettingsLoader.Instance.Settings.Timeout, SettingsLoader.Instance.Settings.Login, SettingsLoader.Instance.Settings.Pas);
            int organizationId = 0;
            try
            {
                var org = client.GetOrganization().FirstOrDefault(o => o.ExtId == SettingsLoader.Instance.Settings.GuidOrg);
                // When no organization matches, org is null and this line throws, so the catch
                // leaves organizationId at 0 and the tag reads "0".
                organizationId = org.Id;
            }
            catch(Exception ex)
            {
                NLogger.Log.Error("[SentryProvider] Failed to collect organization id...");
            }
            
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
                NLogger.Log.Error($"[SentryProvider] Initialization failed: {initException}");
            }
        }
        public static void Capture(Exception ex)
        {
            // Errors raised while capturing are logged and not rethrown, so the exception handlers
            // that call this keep running.
            try
            {
                SentrySdk.CaptureException(ex);
            }
            catch (Exception exception)
            {
                NLogger.Log.Error($"[SentryProvider:Capture] Error: {exception}");
            }
        }
    }
}
