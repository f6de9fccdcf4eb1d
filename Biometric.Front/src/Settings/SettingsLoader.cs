/*
 * Supplies the plugin's SettingsDTO through one process-wide instance. The Settings getter loads
 * on first access. LoadSettings first asks the biometric server for the organization matching the
 * host restaurant's department id and deserializes that server's PluginSettings JSON. Only when
 * that yields null does it fall back to the text value stored in the host's plugin settings.
 * Failures are logged, not thrown, so Settings may return null, and the next access retries the
 * load. AreVersionsEquals separately compares the major and minor parts of a version string with
 * the executing assembly's version.
 */
using Biometric.ApiClient;
using Biometric.Front.DTOs;
using Biometric.Front.Properties;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Resto.Front.Api;
using Resto.Front.Api.Data.Settings;

namespace Biometric.Front.Settings
{
    public class SettingsLoader
    {
        public static SettingsLoader Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// Because a failed load leaves _settings null, each access retries until one load
        /// succeeds.
        /// </summary>
        public SettingsDTO Settings
        {
            get
            {
                if (_settings == null)
                    _instance.LoadSettings();

                return _settings;
            }
        }

        /// <summary>
        /// The private constructor leaves the static field as the only instance. It also assigns
        /// the static Guids; SettingId is the key used to read the host plugin settings.
        /// </summary>
        private SettingsLoader()
        {
            AssemblyId = new Guid("47bb7fbc-a521-48e0-8bab-c0fde49d1e30");
            SettingId = new Guid("47bb7fbc-a521-48e0-8bab-c0fde49d1e36");

            PluginContext.Log.Info($"assemblyId - {AssemblyId}");
        }

        /// <summary>
        /// On .NET Framework, this attribute lets the catch below also receive corrupted-state
        /// exceptions such as access violations.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public void LoadSettings()
        {
            try
            {
                SettingsDTO preparedSettings = LoadSettingsFromAcs();

                if (preparedSettings != null)
                {
                    _settings = preparedSettings;
                }
                else
                {
                    preparedSettings = LoadSettingsFromIiko();

                    if (preparedSettings != null)
                    {
                        // A fallback copy with IsSettingsMovedToAcs set is refused. The exception
                        // is caught below, so _settings keeps its previous value.
                        if (preparedSettings.IsSettingsMovedToAcs)
                            throw new Exception("Settings alredy moved to acs server!");

                        _settings = preparedSettings;
                    }
                    else
                        throw new Exception("Failed to load any settings!");
                }
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"[SettingsLoader:LoadSettings] Error: {ex}");
            }
        }

        private SettingsDTO LoadSettingsFromAcs()
        {
            SettingsDTO preparedSettings;

            try
            {
                // The server address comes from local application settings, not from SettingsDTO,
                // because SettingsDTO is what is being loaded here.
                var client = new BiometricApiClient(new Uri(Biometric.Front.Properties.Settings.Default.BiometricServerAddress),
                                       600000, "<api-login>", "<api-password>");
                PluginContext.Log.Info($"[SettingsLoader:LoadSettingsFromAcs] Trying to load settings for organization with external id: {PluginContext.Operations.GetHostRestaurant().DepartmentId}");

                var orgs = client.GetOrganization();
                PluginContext.Log.Info($"[SettingsLoader:LoadSettingsFromAcs] Collected {orgs.Count} organizations");

                // Any exception in this lookup, including a missing organization or server, lands
                // in the catch. The method then returns null, which sends LoadSettings to the
                // fallback.
                var org = orgs.FirstOrDefault(o => o.ExtId == PluginContext.Operations.GetHostRestaurant().DepartmentId.ToString());
                PluginContext.Log.Info($"[SettingsLoader:LoadSettingsFromAcs] Selected organization with id {org.Id}");

                var server = client.GetServer().FirstOrDefault(s => s.Org == org.Id);
                PluginContext.Log.Info($"[SettingsLoader:LoadSettingsFromAcs] PluginSettings loaded from biometric server: {server.PluginSettings}");

                var obj = JsonConvert.DeserializeObject<SettingsDTO>(server.PluginSettings);

                preparedSettings = obj;
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error($"[SettingsLoader:LoadSettingsFromAcs] Error: {ex}");
                preparedSettings = null;
            }

            return preparedSettings;
        }

        private SettingsDTO LoadSettingsFromIiko()
        {
            var pluginSettings = PluginContext.Integration.GetPluginSettings(SettingId);
            IList<ISetting> rsetting = pluginSettings.GetSettings();
            // Only the first setting is read, and it must be a TextBox. Otherwise tb is null and
            // the exception is logged by the outer catch.
            TextBox tb = rsetting.FirstOrDefault() as TextBox;

            SettingsDTO settings = null;
            try
            {
                try
                {
                    // This handles a value stored as a quoted JSON string with escaped inner
                    // quotes. Dropping the first and last characters and removing every backslash
                    // turns "{\"A\":1}" with its outer quotes into {"A":1}. If that parse fails,
                    // the raw value is tried as plain JSON.
                    settings = JsonConvert.DeserializeObject<SettingsDTO>(tb.Value.Substring(1, tb.Value.Length - 2).Replace("\\", ""));
                }
                catch (Exception)
                {
                    settings = JsonConvert.DeserializeObject<SettingsDTO>(tb.Value);
                }
            }
            catch (Exception ex)
            {
                // If both attempts fail, settings stays null, and LoadSettings treats that as no
                // settings found.
                PluginContext.Log.Error($"Error while deserializing settings: {ex}");
            }

            return settings;
        }

        /// <summary>
        /// The input "5.2.1" gives major "5" and minor "2", which are compared as strings with the
        /// assembly's Major and Minor, so "05" would not equal 5. Input with fewer than two
        /// dot-separated parts throws on the index.
        /// </summary>
        public bool AreVersionsEquals(string Version)
        {
            //Читаю мажорную и минорную версии из конфига
            versioninfo = Version.Split('.');
            versionMajor = versioninfo[0];
            vesrionMinor = versioninfo[1];

            //Сравниваю версии библиотеки с необходимой (из конфига)
            if ((Assembly.GetExecutingAssembly().GetName().Version.Major.ToString() != versionMajor) ||
                (Assembly.GetExecutingAssembly().GetName().Version.Minor.ToString() != vesrionMinor))
            {
                PluginContext.Log.Error("BiometricPlugin: Versions are not equal: front version: "
                    + Assembly.GetExecutingAssembly().GetName().Version.ToString()
                    + ", version from settings:  " + versionMajor
                    + "." + vesrionMinor);

                return false;
            }
            else
            {
                PluginContext.Log.Info("BiometricPlugin: Versions are equal: front version: "
                    + Assembly.GetExecutingAssembly().GetName().Version.Major.ToString() + "."
                    + Assembly.GetExecutingAssembly().GetName().Version.Minor.ToString()
                    + ", version from settings:" + versionMajor + "." + vesrionMinor);

                return true;
            }
        }

        /// <summary>
        /// Created during type initialization, so the constructor's log call runs on the first use
        /// of the class.
        /// </summary>
        private static readonly SettingsLoader _instance = new SettingsLoader();
        /// <summary>
        /// This is static and shared by every access, and stays null until a load succeeds.
        /// </summary>
        private static SettingsDTO _settings;

        public static Guid AssemblyId;
        public static Guid SettingId;
        //Для версионирования
        string[] versioninfo;
        string versionMajor;
        string vesrionMinor;
    }
}
