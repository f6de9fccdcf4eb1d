/*
 * Holds the plugin settings that Newtonsoft.Json reads and writes. Each public field maps to the
 * JSON key named in its JsonProperty attribute, and most keys differ from the field names. For
 * example, "BiometricServerToken" fills ServerToken and "IikoLogin" fills UserName, so renaming a
 * field is safe but changing an attribute string breaks existing settings.
 */
using System;
using Newtonsoft.Json;

namespace Biometric.Front.DTOs {
    public class SettingsDTO {
        [JsonProperty("BiometricServerAddress")]
        public string ServerAddress;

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

        [JsonProperty("")]
        public string PipeName;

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

        [JsonProperty("IikoLogin")]
        public string UserName;
        
        [JsonProperty("IikoPassword")]
        public string Password;
        
        /// <summary>
        /// Chain is filled from the "IikoChainServerAddress" key.
        /// </summary>
        [JsonProperty("IikoChainServerAddress")]
        public string Chain;
        
        /// <summary>
        /// TimeControlCheck is filled from the "ResolveConflictsOnOpeningAttendances" key, so
        /// search by that key, not by the field name.
        /// </summary>
        [JsonProperty("ResolveConflictsOnOpeningAttendances")]
        public bool TimeControlCheck;
        
        [JsonProperty("IsSettingsMovedToAcs")]
        public bool IsSettingsMovedToAcs;
        
        [JsonProperty("UseAttendanceDurationLimitByWorkHours")]
        public bool UseAttendanceDurationLimitByWorkHours;
        
        [JsonProperty("CloseAttendancesAsOpened")]
        public bool CloseAttendancesAsOpened;

        [JsonProperty("WorkHoursEndTime")]
        public DateTime WorkHoursEndTime;
    }
}
