namespace Biometric.Back.OldSettings
{
    /// <summary>
    /// Where the old server is and the organisation number there.
    /// </summary>
    public class OldSettingsData
    {
        public string NameServerBD { get; set; }
        public int NumberBD { get; set; }
    }
}
