/*
 * Presents application-wide settings and terminal-group settings as bindable properties, both kept
 * as name/value string rows fetched through the mediator. FillSettings requests both lists,
 * replaces the two cached collections, then raises change notifications so the view re-reads every
 * setting-backed property. Getters look up a cached string by name and parse it to int or bool
 * where needed. Setters send an edit command with the value converted to text, then reload both
 * lists, so the view shows the stored value. Application settings are keyed by the text of a
 * SettingName member; terminal-group settings are keyed by literal strings.
 */
using Biometric.Application.Requests.Settings.Command.EditSetting;
using Biometric.Application.Requests.Settings.Request;
using Biometric.Application.Requests.Settings.Request.GetSettingList;
using Biometric.Application.Requests.TerminalGroupSettings.Command.EditTerminalGroupSetting;
using Biometric.Application.Requests.TerminalGroupSettings.Request;
using Biometric.Application.Requests.TerminalGroupSettings.Request.GetTerminalGroupSettings;
using Biometric.Core.Enums;
using Biometric.UI.Common.Localization;
using Biometric.UI.Common.ViewModel;
using MediatR;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Biometric.Application.UI.ViewModel;
internal sealed class SettingsViewModel : DisposableViewModelBase
{
    /// <summary>
    /// Injected and never disposed here; every read and write of settings goes through it.
    /// </summary>
    private readonly IMediator _mediator;

    /// <summary>
    /// Replaced as a whole on each reload; getters match rows against SettingName member names.
    /// </summary>
    private ObservableCollection<SettingView> _settings;
    /// <summary>
    /// Replaced on each reload together with _settings; rows are matched by plain string keys such
    /// as "SSID".
    /// </summary>
    private ObservableCollection<TerminalGroupSettingView> _terminalGroupSettings;

    public SettingsViewModel(IMediator mediator)
    {
        _mediator = mediator;

        // Construction returns at FillSettings' first await, so bound properties get real values
        // only when UpdateUiSettings later raises notifications.
        FillSettings();
    }

    /// <summary>
    /// Both lists are assigned before any notification, because UpdateUiSettings covers properties
    /// backed by either cache.
    /// </summary>
    private async void FillSettings()
    {
        var request = new GetSettingListRequest();
        var result = await _mediator.Send(request);
        // A new collection replaces the old one, so a getter sees either the previous list or the
        // complete new one.
        _settings = new ObservableCollection<SettingView>(result);
        var terminalGroupSettingsRequest = new GetTerminalGroupSettingsRequest();
        var terminalGroupSettingsResult = await _mediator.Send(terminalGroupSettingsRequest);
        _terminalGroupSettings = new ObservableCollection<TerminalGroupSettingView>(terminalGroupSettingsResult);
        UpdateUiSettings();
    }

    /// <summary>
    /// Only properties backed by the two caches are notified; Addresses and SupporedLanguages are
    /// left out. A new setting-backed property must be added here to refresh after a reload.
    /// </summary>
    private void UpdateUiSettings()
    {
        OnPropertyChanged(nameof(SelectedLanguage));
        OnPropertyChanged(nameof(SelectedAddress));
        OnPropertyChanged(nameof(ListenerPort));
        OnPropertyChanged(nameof(NotificationsTimeout));
        OnPropertyChanged(nameof(SyncronizationTimeout));
        OnPropertyChanged(nameof(ControllersSyncronizationTimeout));
        OnPropertyChanged(nameof(RequestTimeout));
        OnPropertyChanged(nameof(IsReopenAttendanceModeOn));
        OnPropertyChanged(nameof(IsNotificationsOn));
        OnPropertyChanged(nameof(IsUseCardSlideModeOn));
        OnPropertyChanged(nameof(IsSlowCardRollModeOn));
        OnPropertyChanged(nameof(InstallOnlyRequiredUpdates));
        OnPropertyChanged(nameof(IsAutoStartupModeOn));
        OnPropertyChanged(nameof(UsePincodeAuthorization));
        OnPropertyChanged(nameof(UseHikvisionControllersToVerifyPermissions));
        OnPropertyChanged(nameof(UseZKControllersToVerifyPermissions));
        OnPropertyChanged(nameof(IsCollapseToTaskbarModeOn));
        OnPropertyChanged(nameof(IsApplicationExitConfiramationModeOn));
        OnPropertyChanged(nameof(IsSetNetworkNameManualModeOn));
        OnPropertyChanged(nameof(NetworkName));
    }

    private string GetSettingValueByName(SettingName name)
    {
        // Matches on the enum member's name, e.g. SettingName.RequestTimeout finds the row named
        // "RequestTimeout". With no match the result is null. With duplicate names the first row
        // wins.
        return _settings.FirstOrDefault(s => s.Name == name.ToString())?.Value;
    }

    private string GetTerminalGroupSettingValueByName(string name)
    {
        // Same lookup as GetSettingValueByName, but the caller passes the key text directly.
        return _terminalGroupSettings.FirstOrDefault(s => s.Name == name)?.Value;
    }

    /// <summary>
    /// Each call sends one edit command, then triggers two list requests and a full round of
    /// notifications.
    /// </summary>
    private async void SetSettingValue(SettingName name, string value)
    {
        var editRequest = new EditSettingCommand
        {
            Name = name,
            Value = value,
        };
        await _mediator.Send(editRequest);
        // Reloading after the edit lets the bound controls show what was actually stored, not only
        // what was entered.
        FillSettings();
    }

    /// <summary>
    /// The edit touches only the terminal-group setting, yet the reload refreshes both caches.
    /// </summary>
    private async void SetTerminalGroupSettingValue(string name, string value)
    {
        var editRequest = new EditTerminalGroupSettingCommand
        {
            Name = name,
            Value = value,
        };
        await _mediator.Send(editRequest);
        FillSettings();
    }

    public IEnumerable<string> SupporedLanguages 
    { 
        get
        {
            // Names of the Language members in declaration order; SelectedLanguage stores one of
            // these strings as its value.
            return System.Enum.GetNames(typeof(Language));
        }

        set
        {
            OnPropertyChanged(nameof(SupporedLanguages));
        } 
    }

    public string SelectedLanguage 
    {
        get
        {
            // Returned as stored, with no parsing, unlike the numeric and boolean settings.
            return GetSettingValueByName(SettingName.SelectedLanguage);
        }

        set
        {
            SetSettingValue(SettingName.SelectedLanguage, value);
        }
    }

    public IEnumerable<string> Addresses
    {
        get
        {
            // Local IPv4 addresses, resolved by a DNS lookup of this machine's own name on each
            // read; IPv6 entries are filtered out.
            var addresses = Dns.GetHostAddresses(Dns.GetHostName())
                   .Where(f => f.AddressFamily == AddressFamily.InterNetwork)
                   .Select(ip => ip.ToString());
            return addresses;
        }
    }

    public string SelectedAddress
    {
        get
        {
            // Read independently of Addresses, so a stored address that is not in that list is
            // still returned.
            return GetSettingValueByName(SettingName.ControllerListenerIp);
        }

        set
        {
            SetSettingValue(SettingName.ControllerListenerIp, value);
        }
    }

    public int ListenerPort 
    { 
        get
        {
            // Stored as decimal text: "5000" reads as 5000, and setting 5001 stores "5001".
            return int.Parse(GetSettingValueByName(SettingName.ControllerListenerPort));
        }
        
        set
        {
            SetSettingValue(SettingName.ControllerListenerPort, value.ToString());
        } 
    }

    public int NotificationsTimeout
    {
        get
        {
            // Follows the same text-to-int round trip as ListenerPort.
            return int.Parse(GetSettingValueByName(SettingName.NotificationsTimeout));
        }

        set
        {
            SetSettingValue(SettingName.NotificationsTimeout, value.ToString());
        }
    }

    public int SyncronizationTimeout 
    {
        get
        {
            return int.Parse(GetSettingValueByName(SettingName.SyncronizationTimeout));
        }

        set
        {
            SetSettingValue(SettingName.SyncronizationTimeout, value.ToString());
        }
    }

    public int ControllersSyncronizationTimeout
    {
        get
        {
            return int.Parse(GetSettingValueByName(SettingName.ControllersSyncronizationTimeout));
        }

        set
        {
            SetSettingValue(SettingName.ControllersSyncronizationTimeout, value.ToString());
        }
    }

    public int RequestTimeout
    {
        get
        {
            return int.Parse(GetSettingValueByName(SettingName.RequestTimeout));
        }

        set
        {
            SetSettingValue(SettingName.RequestTimeout, value.ToString());
        }
    }

    public bool IsReopenAttendanceModeOn 
    {
        get
        {
            // bool.ToString writes "True" or "False", and bool.Parse accepts either case, so
            // values written by the setter read back unchanged.
            return bool.Parse(GetSettingValueByName(SettingName.IsReopenAttendanceModeOn));
        }

        set
        {
            SetSettingValue(SettingName.IsReopenAttendanceModeOn, value.ToString());
        }
    }

    public bool IsNotificationsOn
    {
        get
        {
            return bool.Parse(GetSettingValueByName(SettingName.IsNotificationsOn));
        }

        set
        {
            SetSettingValue(SettingName.IsNotificationsOn, value.ToString());
        }
    }

    public bool IsUseCardSlideModeOn
    {
        get
        {
            // Same boolean round trip as IsReopenAttendanceModeOn, under its own SettingName key.
            return bool.Parse(GetSettingValueByName(SettingName.IsUseCardSlideModeOn));
        }

        set
        {
            SetSettingValue(SettingName.IsUseCardSlideModeOn, value.ToString());
        }
    }

    public bool IsSlowCardRollModeOn
    {
        get
        {
            return bool.Parse(GetSettingValueByName(SettingName.IsSlowCardRollModeOn));
        }

        set
        {
            SetSettingValue(SettingName.IsSlowCardRollModeOn, value.ToString());
        }
    }

    public bool InstallOnlyRequiredUpdates 
    {
        get
        {
            // Stored as "True" or "False" under the InstallOnlyRequiredUpdates key.
            return bool.Parse(GetSettingValueByName(SettingName.InstallOnlyRequiredUpdates));
        }

        set
        {
            SetSettingValue(SettingName.InstallOnlyRequiredUpdates, value.ToString());
        }
    }

    public bool IsAutoStartupModeOn
    {
        get
        {
            return bool.Parse(GetSettingValueByName(SettingName.IsAutoStartupModeOn));
        }

        set
        {
            SetSettingValue(SettingName.IsAutoStartupModeOn, value.ToString());
        }
    }

    public bool UsePincodeAuthorization
    {
        get
        {
            // Same boolean round trip, keyed by SettingName.UsePincodeAuthorization.
            return bool.Parse(GetSettingValueByName(SettingName.UsePincodeAuthorization));
        }

        set
        {
            SetSettingValue(SettingName.UsePincodeAuthorization, value.ToString());
        }
    }

    public bool UseHikvisionControllersToVerifyPermissions
    {
        get
        {
            return bool.Parse(GetSettingValueByName(SettingName.UseHikvisionControllersToVerifyPermissions));
        }

        set
        {
            SetSettingValue(SettingName.UseHikvisionControllersToVerifyPermissions, value.ToString());
        }
    }

    public bool UseZKControllersToVerifyPermissions
    {
        get
        {
            return bool.Parse(GetSettingValueByName(SettingName.UseZKControllersToVerifyPermissions));
        }

        set
        {
            SetSettingValue(SettingName.UseZKControllersToVerifyPermissions, value.ToString());
        }
    }

    public bool IsCollapseToTaskbarModeOn
    {
        get
        {
            // Same boolean round trip, keyed by SettingName.IsCollapseToTaskbarModeOn.
            return bool.Parse(GetSettingValueByName(SettingName.IsCollapseToTaskbarModeOn));
        }

        set
        {
            SetSettingValue(SettingName.IsCollapseToTaskbarModeOn, value.ToString());
        }
    }

    public bool IsApplicationExitConfiramationModeOn
    {
        get
        {
            return bool.Parse(GetSettingValueByName(SettingName.IsApplicationExitConfiramationModeOn));
        }

        set
        {
            SetSettingValue(SettingName.IsApplicationExitConfiramationModeOn, value.ToString());
        }
    }

    public bool IsSetNetworkNameManualModeOn
    {
        get
        {
            // Read from the terminal-group cache by literal key; writing through the setter stores
            // "True" or "False", which reads back unchanged.
            return bool.Parse(GetTerminalGroupSettingValueByName("IsSetNetworkNameManualModeOn"));
        }

        set
        {
            SetTerminalGroupSettingValue("IsSetNetworkNameManualModeOn", value.ToString());
        }
    }
    public string NetworkName
    {
        get
        {
            // The terminal-group row keyed "SSID" holds this value as plain text, not parsed.
            return GetTerminalGroupSettingValueByName("SSID");
        }

        set
        {
            // Writing goes to the same "SSID" key, then both caches are reloaded.
            SetTerminalGroupSettingValue("SSID", value);
        }
    }

    /// <summary>
    /// Nothing is released here; this class adds no subscriptions and holds only the mediator and
    /// the two cached lists.
    /// </summary>
    public override void Dispose()
    {
    }
}
