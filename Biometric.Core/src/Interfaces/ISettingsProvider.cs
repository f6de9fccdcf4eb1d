/*
 * Typed access to application settings: each property reads or writes one setting as a bool, int,
 * string, TimeOnly, DateTime or enum. InitSetting takes a SettingName with a string value and its
 * source. GetSettingByName looks up a Setting by its name text, and UpdateSetting stores a whole
 * Setting asynchronously. SettingUpdatedNotification is a settable delegate taking a SettingName,
 * so assigning it replaces any earlier handler.
 */
using Biometric.Core.Enums;
using Biometric.Core.Models;

namespace Biometric.Core.Interfaces;
public interface ISettingsProvider
{
    public string ApplicationVersion { get; set; }
    public bool AutoCloseAttendance { get; set; }
    public string ControllerListenerIp { get; set; }

    public int ControllerListenerPort { get; set; }
    public int ControllersSyncronizationTimeout { get; set; }
    public bool InstallOnlyRequiredUpdates { get; set; }
    public bool IsAutoStartupModeOn { get; set; }
    public bool IsNotificationsOn { get; set; }
    public bool IsReopenAttendanceModeOn { get; set; }
    public bool IsSlowCardRollModeOn { get; set; }
    public bool IsSuccessfulInitialLogin { get; set; }
    public bool IsUseCardSlideModeOn { get; set; }
    /// <summary>
    /// A DateTime, not a DateTimeOffset like the attendance times, so no UTC offset is carried with
    /// it.
    /// </summary>
    public DateTime LastDbDataUpdateTime { get; set; }
    public bool LimitAttendanceDurationByRoles { get; set; }
    public int ListenerPort { get; set; }
    public string Login { get; set; }
    public int NotificationsTimeout { get; set; }
    public int OrganizationId { get; set; }
    public string Password { get; set; }
    public string SelectedLanguage { get; set; }
    public int SettingsGroupId { get; set; }
    public int SettingsRevision { get; set; }
    public Action<SettingName> SettingUpdatedNotification { get; set; }
    public int SyncronizationTimeout { get; set; }
    public int Threshold { get; set; }
    public TimeOnly TimeEndWorkingDate { get; set; }
    public TimeOnly TimeStartWorkingDate { get; set; }
    public bool UsePincodeAuthorization { get; set; }
    public int RequestTimeout { get; set; }
    public bool UseHikvisionControllersToVerifyPermissions { get; set; }
    public bool UseZKControllersToVerifyPermissions { get; set; }
    public bool IsCollapseToTaskbarModeOn { get; set; }
    public bool IsApplicationExitConfiramationModeOn { get; set; }
    /// <summary>
    /// Nullable, so these and the terminal properties below can report no value as null, unlike the
    /// plain int settings above.
    /// </summary>
    public int? CurrnetTerminalGroupId { get; set; }
    public int? CurrnetTerminalId { get; set; }
    public int? TerminalSettingsGroupId { get; set; }
    public int? TerminalGroupRevision { get; set; }
    public string SSID { get; set; }
    public bool IsSetNetworkNameManualModeOn { get; set; }

    public bool IsSetNetworkBssidManualModeOn { get; set; }

    public string BSSID { get; set; }

    public string WIFI_PASSWORD { get; set; }

    public AttendanceDurationLimitMode AttendanceDurationLimitMode { get; set; }

    /// <summary>
    /// Init without saving a setting (saving the setting with the default value)
    /// </summary>
    void InitSetting(SettingName settingName, string value, SettingSource source);
    /// <summary>
    /// Takes the name as text rather than as a SettingName.
    /// </summary>
    Setting GetSettingByName(string settingName);

    /// <summary>
    /// Takes the whole Setting, including its Source, and completes asynchronously.
    /// </summary>
    Task UpdateSetting(Setting setting);
}
