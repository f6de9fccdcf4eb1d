/*
 * Holds the plug-in settings as public fields, serialized with Newtonsoft.Json under the names in
 * the JsonProperty attributes. Those names, not the field names, must match the stored record.
 * Fields missing from the JSON keep their defaults: null for strings and the Uri, 0 for numbers,
 * false for flags and DateTime.MinValue for the time.
 */
using System;
using Newtonsoft.Json;

namespace Biometric.Back.Settings
{
    /// <summary>
    /// The plug-in's settings as the biometric server keeps them for this POS server (as JSON in
    /// its server record); the names are those the front plug-in reads the same record with.
    /// </summary>
    public class SettingsData
    {
        /// <summary>
        /// The JSON names are the contract with the stored record: renaming a field is harmless,
        /// but changing one of these strings drops its stored value.
        /// </summary>
        [JsonProperty("BiometricServerAddress")]
        public Uri ServerAddress;

        [JsonProperty("BiometricServerToken")]
        public string ServerToken;

        [JsonProperty("BiometricRequestTimeout")]
        public int Timeout;

        [JsonProperty("CurrentPluginVersion")]
        public string Version;

        [JsonProperty("BiometricLogin")]
        public string Login;

        [JsonProperty("BiometricPassword")]
        public string Pas;

        [JsonProperty("ServerOrganizationGuid")]
        public string GuidOrg;

        [JsonProperty("Threshold")]
        public int Threshold;

        [JsonProperty("IikoRmsServerAddress")]
        public string IikoServerAddress;

        [JsonProperty("RetryCount")]
        public int RetryCount;

        [JsonProperty("SynchronizationMinutesCount")]
        public int SyncMinutesCount;

        [JsonProperty("SentryKey")]
        public string SentryKey;

        /// <summary>
        /// These two fields are stored under JSON names that differ from the field names, so look
        /// them up by the attribute name.
        /// </summary>
        [JsonProperty("IikoLogin")]
        public string UserName;

        [JsonProperty("IikoPassword")]
        public string Password;

        [JsonProperty("IikoChainServerAddress")]
        public string Chain;

        /// <summary>
        /// This flag is stored under a name unrelated to the field name.
        /// </summary>
        [JsonProperty("ResolveConflictsOnOpeningAttendances")]
        public bool TimeControlCheck;

        [JsonProperty("UseAttendanceDurationLimitByWorkHours")]
        public bool UseAttendanceDurationLimitByWorkHours;

        [JsonProperty("CloseAttendancesAsOpened")]
        public bool CloseAttendancesAsOpened;

        [JsonProperty("WorkHoursEndTime")]
        public DateTime WorkHoursEndTime;

        [JsonProperty("UseAuthUserByFP")]
        public bool UseAuthUserByFP;

        [JsonProperty("IsAdmin")]
        public bool IsAdmin;
    }
}
