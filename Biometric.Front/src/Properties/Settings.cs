/*
 * Exposes read-only, application-scoped values. ApplicationSettingsBase looks up each property by
 * its name and falls back to the DefaultSettingValue string, converted to the property's type,
 * when the configuration has no entry. All reads go through the single Default instance.
 */
using System.Configuration;

namespace Biometric.Front.Properties
{
    /// <summary>
    /// The plug-in's settings, read from Biometric.Front.dll.config (the host runs the plug-in with that
    /// file as its configuration). The defaults are those of the shipped file.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized returns a thread-safe settings wrapper typed as the base class, hence the
        /// cast.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// Application-scoped properties have no setters, so a value changes only by editing the
        /// configuration file, and the property name must match the entry's name.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("False")]
        public bool FingerMain => (bool)this[nameof(FingerMain)];

        [ApplicationScopedSetting, DefaultSettingValue("True")]
        public bool TimeControl => (bool)this[nameof(TimeControl)];

        [ApplicationScopedSetting, DefaultSettingValue("False")]
        public bool MultiControl => (bool)this[nameof(MultiControl)];

        [ApplicationScopedSetting, DefaultSettingValue("False")]
        public bool FaceScannerMain => (bool)this[nameof(FaceScannerMain)];

        [ApplicationScopedSetting, DefaultSettingValue("False")]
        public bool FaceScannerTimeControl => (bool)this[nameof(FaceScannerTimeControl)];

        /// <summary>
        /// Both addresses default to the local machine.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("127.0.0.1")]
        public string ScannerIp => (string)this[nameof(ScannerIp)];

        [ApplicationScopedSetting, DefaultSettingValue("127.0.0.1")]
        public string FaceScannerListenerIp => (string)this[nameof(FaceScannerListenerIp)];

        /// <summary>
        /// The default ends with a slash, which matters when relative paths are resolved against
        /// it.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("http://127.0.0.1:5180/")]
        public string BiometricServerAddress => (string)this[nameof(BiometricServerAddress)];

        [ApplicationScopedSetting, DefaultSettingValue("5")]
        public int PluginRestartTimeout => (int)this[nameof(PluginRestartTimeout)];

        [ApplicationScopedSetting, DefaultSettingValue("5")]
        public int TimeOutTimeControl => (int)this[nameof(TimeOutTimeControl)];

        [ApplicationScopedSetting, DefaultSettingValue("False")]
        public bool IfCardProblems => (bool)this[nameof(IfCardProblems)];

        [ApplicationScopedSetting, DefaultSettingValue("False")]
        public bool UseAlternativeAuthorizationMethod => (bool)this[nameof(UseAlternativeAuthorizationMethod)];

        /// <summary>
        /// A value that cannot be converted to the property's type fails when the property is first
        /// read, not at startup.
        /// </summary>
        [ApplicationScopedSetting, DefaultSettingValue("3")]
        public int CountOfAuthAttempt => (int)this[nameof(CountOfAuthAttempt)];

        [ApplicationScopedSetting, DefaultSettingValue("False")]
        public bool UseWpfNotifications => (bool)this[nameof(UseWpfNotifications)];
    }
}
