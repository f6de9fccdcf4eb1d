namespace Biometric.Application.Requests.Settings.Request
{
    /// <summary>
    /// A terminal setting as the settings screen shows it: its SettingName and its value as text.
    /// </summary>
    public class SettingView
    {
        public string Name { get; set; } = null!;
        public string? Value { get; set; }
    }
}
