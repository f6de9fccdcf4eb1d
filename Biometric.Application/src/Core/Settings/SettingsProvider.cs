/*
 * Every typed property reads its setting through Get, which finds the stored string by the
 * SettingName text and converts it with the invariant culture. Setters go through Set, which
 * formats the value invariantly and hands it to UpdateSetting. UpdateSetting always saves, but
 * only a real change of value calls SettingUpdatedNotification and publishes a
 * SettingChangedNotification through MediatR. Each read goes to the repository; nothing is cached
 * here.
 */
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using Biometric.Core.Enums;
using Biometric.Core.Events;
using Biometric.Core.Exceptions;
using Biometric.Core.Interfaces;
using Biometric.Core.Interfaces.Repositories;
using Biometric.Core.Models;
using MediatR;

namespace Biometric.Application.Core.Settings;

/// <summary>
/// The terminal's settings, kept in the local store under their SettingName. A setting not stored yet
/// reads as its default; a new value is saved at once and announced.
/// </summary>
public sealed class SettingsProvider : ISettingsProvider
{
    private readonly ISettingRepository _repository;
    private readonly IPublisher _publisher;

    public SettingsProvider(ISettingRepository repository, IPublisher publisher)
    {
        _repository = repository;
        _publisher = publisher;
    }

    /// <summary>
    /// It starts as a no-op, so it can be invoked with no subscriber; assigning it replaces any
    /// earlier handler.
    /// </summary>
    public Action<SettingName> SettingUpdatedNotification { get; set; } = _ => { };

    public string ApplicationVersion { get => Get(SettingName.ApplicationVersion, "0.0.0.0"); set => Set(SettingName.ApplicationVersion, value); }
    public bool AutoCloseAttendance { get => Get(SettingName.AutoCloseAttendance, false); set => Set(SettingName.AutoCloseAttendance, value); }
    /// <summary>
    /// A null fallback makes an unset address fall through to DefaultAddress, which is computed
    /// anew on every read and never stored.
    /// </summary>
    public string ControllerListenerIp { get => Get(SettingName.ControllerListenerIp, (string?)null) ?? DefaultAddress(); set => Set(SettingName.ControllerListenerIp, value); }
    public int ControllerListenerPort { get => Get(SettingName.ControllerListenerPort, 8000); set => Set(SettingName.ControllerListenerPort, value); }
    public int ControllersSyncronizationTimeout { get => Get(SettingName.ControllersSyncronizationTimeout, 30); set => Set(SettingName.ControllersSyncronizationTimeout, value); }
    public bool InstallOnlyRequiredUpdates { get => Get(SettingName.InstallOnlyRequiredUpdates, false); set => Set(SettingName.InstallOnlyRequiredUpdates, value); }
    public bool IsAutoStartupModeOn { get => Get(SettingName.IsAutoStartupModeOn, false); set => Set(SettingName.IsAutoStartupModeOn, value); }
    public bool IsNotificationsOn { get => Get(SettingName.IsNotificationsOn, true); set => Set(SettingName.IsNotificationsOn, value); }
    public bool IsReopenAttendanceModeOn { get => Get(SettingName.IsReopenAttendanceModeOn, false); set => Set(SettingName.IsReopenAttendanceModeOn, value); }
    public bool IsSlowCardRollModeOn { get => Get(SettingName.IsSlowCardRollModeOn, false); set => Set(SettingName.IsSlowCardRollModeOn, value); }
    public bool IsSuccessfulInitialLogin { get => Get(SettingName.IsSuccessfulInitialLogin, false); set => Set(SettingName.IsSuccessfulInitialLogin, value); }
    public bool IsUseCardSlideModeOn { get => Get(SettingName.IsUseCardSlideModeOn, false); set => Set(SettingName.IsUseCardSlideModeOn, value); }
    /// <summary>
    /// Reads as DateTime.MinValue until a value is stored, so any real timestamp compares later.
    /// </summary>
    public DateTime LastDbDataUpdateTime { get => Get(SettingName.LastDbDataUpdateTime, DateTime.MinValue); set => Set(SettingName.LastDbDataUpdateTime, value); }
    public bool LimitAttendanceDurationByRoles { get => Get(SettingName.LimitAttendanceDurationByRoles, false); set => Set(SettingName.LimitAttendanceDurationByRoles, value); }
    // The settings screen writes the listener port under this name; it is the controller listener port.
    public int ListenerPort { get => ControllerListenerPort; set => ControllerListenerPort = value; }
    public string Login { get => Get(SettingName.Login, ""); set => Set(SettingName.Login, value); }
    public int NotificationsTimeout { get => Get(SettingName.NotificationsTimeout, 5); set => Set(SettingName.NotificationsTimeout, value); }
    public int OrganizationId { get => Get(SettingName.OrganizationId, 0); set => Set(SettingName.OrganizationId, value); }
    public string Password { get => Get(SettingName.Password, ""); set => Set(SettingName.Password, value); }
    public string SelectedLanguage { get => Get(SettingName.SelectedLanguage, ""); set => Set(SettingName.SelectedLanguage, value); }
    public int SettingsGroupId { get => Get(SettingName.SettingsGroupId, 0); set => Set(SettingName.SettingsGroupId, value); }
    public int SettingsRevision { get => Get(SettingName.SettingsRevision, 0); set => Set(SettingName.SettingsRevision, value); }
    public int SyncronizationTimeout { get => Get(SettingName.SyncronizationTimeout, 30); set => Set(SettingName.SyncronizationTimeout, value); }
    public int Threshold { get => Get(SettingName.Threshold, 0); set => Set(SettingName.Threshold, value); }
    /// <summary>
    /// With nothing stored, the working day spans the whole day, from TimeOnly.MinValue to
    /// TimeOnly.MaxValue.
    /// </summary>
    public TimeOnly TimeEndWorkingDate { get => Get(SettingName.TimeEndWorkingDate, TimeOnly.MaxValue); set => Set(SettingName.TimeEndWorkingDate, value); }
    public TimeOnly TimeStartWorkingDate { get => Get(SettingName.TimeStartWorkingDate, TimeOnly.MinValue); set => Set(SettingName.TimeStartWorkingDate, value); }
    public bool UsePincodeAuthorization { get => Get(SettingName.UsePincodeAuthorization, false); set => Set(SettingName.UsePincodeAuthorization, value); }
    public int RequestTimeout { get => Get(SettingName.RequestTimeout, 30); set => Set(SettingName.RequestTimeout, value); }
    public bool UseHikvisionControllersToVerifyPermissions { get => Get(SettingName.UseHikvisionControllersToVerifyPermissions, false); set => Set(SettingName.UseHikvisionControllersToVerifyPermissions, value); }
    public bool UseZKControllersToVerifyPermissions { get => Get(SettingName.UseZKControllersToVerifyPermissions, false); set => Set(SettingName.UseZKControllersToVerifyPermissions, value); }
    public bool IsCollapseToTaskbarModeOn { get => Get(SettingName.IsCollapseToTaskbarModeOn, false); set => Set(SettingName.IsCollapseToTaskbarModeOn, value); }
    public bool IsApplicationExitConfiramationModeOn { get => Get(SettingName.IsApplicationExitConfiramationModeOn, false); set => Set(SettingName.IsApplicationExitConfiramationModeOn, value); }
    /// <summary>
    /// These nullable settings read as null, not 0, while unset; storing null writes a null value,
    /// which reads back as null.
    /// </summary>
    public int? CurrnetTerminalGroupId { get => Get<int?>(SettingName.CurrentTerminalGroupId, null); set => Set(SettingName.CurrentTerminalGroupId, value); }
    public int? CurrnetTerminalId { get => Get<int?>(SettingName.CurrentTerminalId, null); set => Set(SettingName.CurrentTerminalId, value); }
    public int? TerminalSettingsGroupId { get => Get<int?>(SettingName.TerminalSettingsGroupId, null); set => Set(SettingName.TerminalSettingsGroupId, value); }
    public int? TerminalGroupRevision { get => Get<int?>(SettingName.TerminalGroupRevision, null); set => Set(SettingName.TerminalGroupRevision, value); }
    public string SSID { get => Get(SettingName.SSID, ""); set => Set(SettingName.SSID, value); }
    public bool IsSetNetworkNameManualModeOn { get => Get(SettingName.IsSetNetworkNameManualModeOn, false); set => Set(SettingName.IsSetNetworkNameManualModeOn, value); }
    public bool IsSetNetworkBssidManualModeOn { get => Get(SettingName.IsSetNetworkBssidManualModeOn, false); set => Set(SettingName.IsSetNetworkBssidManualModeOn, value); }
    public string BSSID { get => Get(SettingName.BSSID, ""); set => Set(SettingName.BSSID, value); }
    public string WIFI_PASSWORD { get => Get(SettingName.WIFI_PASSWORD, ""); set => Set(SettingName.WIFI_PASSWORD, value); }
    public AttendanceDurationLimitMode AttendanceDurationLimitMode { get => Get(SettingName.AttendanceDurationLimitMode, AttendanceDurationLimitMode.Disabled); set => Set(SettingName.AttendanceDurationLimitMode, value); }

    /// <summary>
    /// Seeds a setting only when none is stored yet, so a value already there, from any source, is
    /// kept; seeding neither notifies nor publishes.
    /// </summary>
    public void InitSetting(SettingName settingName, string value, SettingSource source)
    {
        if (Find(settingName.ToString()) is null)
            _repository.Save(new Setting { Name = settingName.ToString(), Value = value, Source = source });
    }

    public Setting GetSettingByName(string settingName) => _repository.GetSettingByName(settingName);

    /// <summary>
    /// The old value is read before saving so the check below compares against what was stored.
    /// </summary>
    public Task UpdateSetting(Setting setting)
    {
        var old = Find(setting.Name);
        _repository.Save(setting);
        // An unchanged value is still saved but announced to nobody; a first save of a null value
        // also counts as unchanged, since a missing old setting yields null too.
        if (old?.Value == setting.Value)
            return Task.CompletedTask;
        // Names outside SettingName skip the callback but are still published.
        if (Enum.TryParse(setting.Name, out SettingName name))
            SettingUpdatedNotification?.Invoke(name);
        return _publisher.Publish(new SettingChangedNotification { Setting = setting });
    }

    /// <summary>
    /// Only NotFoundException means not stored; any other repository error propagates to the
    /// caller.
    /// </summary>
    private Setting? Find(string name)
    {
        try
        {
            return _repository.GetSettingByName(name);
        }
        catch (NotFoundException)
        {
            return null;
        }
    }

    private T Get<T>(SettingName name, T fallback)
    {
        var value = Find(name.ToString())?.Value;
        // An empty stored string reads as the default, just like a missing one.
        if (string.IsNullOrEmpty(value))
            return fallback;
        // Nullable targets are unwrapped so that int? parses like int, e.g. "5" gives 5.
        var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
        // Enum.Parse accepts the member name that Set writes, e.g. "Disabled", as well as a
        // number, and throws on an unknown name.
        if (type.IsEnum)
            return (T)Enum.Parse(type, value);
        // TimeOnly isn't IConvertible, so Convert.ChangeType can't produce it and it is parsed on
        // its own.
        if (type == typeof(TimeOnly))
            return (T)(object)TimeOnly.Parse(value, CultureInfo.InvariantCulture);
        // Everything else goes through Convert.ChangeType with the invariant culture, e.g. "True"
        // to true or "30" to 30; text that doesn't fit the type throws from the getter.
        return (T)Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
    }

    // Announced without waiting, so a setter never blocks on what the handlers do.
    private void Set<T>(SettingName name, T value)
    {
        // UpdateSetting isn't async, so a repository failure still throws from the setter; only
        // the publish task is left unawaited.
        _ = UpdateSetting(new Setting
        {
            Name = name.ToString(),
            Value = value is IFormattable formattable ? formattable.ToString(null, CultureInfo.InvariantCulture) : value?.ToString(),
            Source = SettingSource.Terminal
        });
    }

    private static string DefaultAddress()
    {
        try
        {
            return Dns.GetHostAddresses(Dns.GetHostName()).FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork)?.ToString() ?? IPAddress.Loopback.ToString();
        }
        catch (SocketException)
        {
            return IPAddress.Loopback.ToString();
        }
    }
}
