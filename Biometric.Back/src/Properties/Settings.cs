using System.Configuration;

namespace Biometric.Back.Properties
{
    /// <summary>
    /// The plug-in's application settings, read from the configuration file of the application
    /// domain the host runs it in (applicationSettings/Biometric.Back.Properties.Settings); the
    /// default points at this machine.
    /// </summary>
    internal sealed class Settings
    {
        public static Settings Default { get; } = new Settings();

        public string BiometricServerAddress => Get("BiometricServerAddress") ?? "http://127.0.0.1:5080/";

        private static string Get(string name)
        {
            var section = ConfigurationManager.GetSection("applicationSettings/Biometric.Back.Properties.Settings") as ClientSettingsSection;
            return section?.Settings.Get(name)?.Value.ValueXml.InnerText;
        }
    }
}
