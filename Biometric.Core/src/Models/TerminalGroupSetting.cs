/*
 * Name/value record for one terminal group setting, with string constants for known setting names.
 */
namespace Biometric.Core.Models
{
    public class TerminalGroupSetting
    {
        /// <summary>
        /// These constants are setting names to compare with or assign to Name, not property names.
        /// </summary>
        public const string SettingsGroupId = "SettingsGroupId";
        public const string Revision = "Revision";
        public const string SSID = "SSID";
        public const string IsSetNetworkNameManualModeOn = "IsSetNetworkNameManualModeOn";
        public const string IsSetNetworkBssidManualModeOn = "IsSetNetworkBssidManualModeOn";
        public const string BSSID = "BSSID";
        
        public int Id { get; set; }
        public int ExternalId { get; set; }
        public string? Name { get; set; }
        public string? Value { get; set; }
        public bool IsSynchronized { get; set; }

        public override string ToString()
        {
            // A Name of SSID with a Value of Office renders as "SSID: Office". A null Name or
            // Value becomes empty text here.
            return $"{Name}: {Value}";
        }
    }
}
