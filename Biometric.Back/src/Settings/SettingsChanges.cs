namespace Biometric.Back.Settings
{
    /// <summary>
    /// The last settings change a user made in this session, as the settings page logged it.
    /// </summary>
    public static class SettingsChanges
    {
        public static string RecentLog { get; set; }
    }
}
