/*
 * Exposes the application's settings to the UI as bindable properties, where each property reads
 * and writes straight through to the shared SettingsProvider and most setters then raise
 * PropertyChanged. Besides the bound properties, SetValue accepts a setting name and its text
 * form. It first asks InternalAuthService for write access to the Settings module, and only if
 * access is granted does it parse the text and assign it through the matching property, so the
 * same notification path runs. The model keeps no values of its own, so the provider is the single
 * source of truth.
 */
using Biometric.Application.Core.Biometric.Authorization;
using Biometric.Application.Core.Biometric.EventProcessors;
using Biometric.Application.Core.Entity.Models;
using Biometric.Application.Core.Settings;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Biometric.Application.UI.Model
{
    public sealed class SettingsModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Holds no copies of the values: every getter reads from this provider, so changes made to
        /// the provider elsewhere show up on the next read.
        /// </summary>
        private readonly SettingsProvider _settingsProvider;
        /// <summary>
        /// Used only by CanSetValue to gate SetValue; the bound property setters do not consult it.
        /// </summary>
        private readonly InternalAuthService _internalAuthService;

        public SettingsModel(SettingsProvider settingsProvider, InternalAuthService internalAuthService)
        {
            _settingsProvider = settingsProvider;
            _internalAuthService = internalAuthService;
        }

        /// <summary>
        /// Writes to the provider only when the new address differs from the stored one, so
        /// assigning the current value leaves the provider untouched.
        /// </summary>
        public string SelectedAddress
        {
            get => _settingsProvider.ControllerListenerIp;
            set
            {
                if (_settingsProvider.ControllerListenerIp != value)
                {
                    _settingsProvider.ControllerListenerIp = value;
                }
            }
        }
        public IEnumerable<string> Addresses
        {
            get => Dns.GetHostAddresses(Dns.GetHostName()).
                       Where(f => f.AddressFamily == AddressFamily.InterNetwork).
                       Select(ip => ip.ToString());
        }

        public IEnumerable<string> BiometricModes
        {
            // Lists the enum member names except Default and MultiControl, so those two never
            // appear as choices in the UI.
            get => typeof(BiometricMode).GetEnumNames()
                                        .Where(static e => e != nameof(BiometricMode.Default)
                                                        && e != nameof(BiometricMode.MultiControl));
            // The assigned value is discarded; assigning anything only raises PropertyChanged for
            // BiometricModes, which makes bindings re-read the list.
            set => OnPropertyChanged();
        }

        /// <summary>
        /// Stores the chosen name as a string in the provider rather than as a BiometricMode value.
        /// </summary>
        public string SelectedBiometricMode
        {
            get => _settingsProvider.BiometricMode;
            set
            {
                _settingsProvider.BiometricMode = value;
                OnPropertyChanged();
            }
        }

        public int ListenerPort
        {
            get
            {
                return _settingsProvider.ListenerPort;
            }
            set
            {
                _settingsProvider.ListenerPort = value;
                OnPropertyChanged();
            }
        }

        public int Threshold
        {
            get
            {
                return _settingsProvider.Threshold;
            }
            set
            {
                _settingsProvider.Threshold = value;
                OnPropertyChanged();
            }
        }

        public int SyncronizationTimeout
        {
            get => _settingsProvider.SyncronizationTimeout;
            set
            {
                _settingsProvider.SyncronizationTimeout = value;
                OnPropertyChanged();
            }
        }

        public int ControllersSyncronizationTimeout
        {
            get => _settingsProvider.ControllersSyncronizationTimeout;
            set
            {
                _settingsProvider.ControllersSyncronizationTimeout = value;
                OnPropertyChanged();
            }
        }

        public bool IsReopenAttendanceModeOn
        {
            get
            {
                return _settingsProvider.IsReopenAttendanceModeOn;
            }
            set
            {
                _settingsProvider.IsReopenAttendanceModeOn = value;
                OnPropertyChanged();
            }
        }

        public bool IsNotificationsOn
        {
            get
            {
                return _settingsProvider.IsNotificationsOn;
            }
            set
            {
                _settingsProvider.IsNotificationsOn = value;
                OnPropertyChanged();
            }
        }

        public bool IsUseCardSlideModeOn
        {
            get
            {
                return _settingsProvider.IsUseCardSlideModeOn;
            }
            set
            {
                _settingsProvider.IsUseCardSlideModeOn = value;
                OnPropertyChanged();
            }
        }

        public bool IsSlowCardRollModeOn
        {
            get
            {
                return _settingsProvider.IsSlowCardRollModeOn;
            }
            set
            {
                _settingsProvider.IsSlowCardRollModeOn = value;
                OnPropertyChanged();
            }
        }

        public bool InstallOnlyRequiredUpdates
        {
            get
            {
                return _settingsProvider.InstallOnlyRequiredUpdates;
            }
            set
            {
                _settingsProvider.InstallOnlyRequiredUpdates = value;
                OnPropertyChanged();
            }
        }

        public string SelectedLanguage
        {
            get
            {
                return _settingsProvider.SelectedLanguage;
            }
            set
            {
                _settingsProvider.SelectedLanguage = value;
                OnPropertyChanged();
            }
        }

        public int NotificationsTimeout
        {
            get
            {
                return _settingsProvider.NotificationsTimeout;
            }
            set
            {
                _settingsProvider.NotificationsTimeout = value;
                OnPropertyChanged();
            }
        }

        public bool IsAutoStartupModeOn
        {
            get
            {
                return _settingsProvider.IsAutoStartupModeOn;
            }
            set
            {
                _settingsProvider.IsAutoStartupModeOn = value;
                OnPropertyChanged();
            }
        }

        public bool UsePincodeAuthorization
        {
            get
            {
                return _settingsProvider.UsePincodeAuthorization;
            }
            set
            {
                _settingsProvider.UsePincodeAuthorization = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Nullable because no handler may be attached. In that case OnPropertyChanged does
        /// nothing.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the Threshold setter raises a
        /// change for "Threshold" without passing it explicitly.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string prop = "")
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }

        /// <summary>
        /// Builds a write request for the Settings module and returns whatever WaitForAccessGranted
        /// resolves to. The caller waits for as long as that service takes to decide.
        /// </summary>
        public async Task<bool> CanSetValue()
        {
            var canSetValue = await _internalAuthService.WaitForAccessGranted(
                new AccessRequest(
                    new AccessRequestSource()
                    {
                        Module = AccessModule.Settings,
                        AccessMode = AccessMode.Write
                    }
                )
            );

            return canSetValue;
        }

        /// <summary>
        /// Being async void, callers cannot await it. The setting changes some time after the call
        /// returns, once the access check completes. Exceptions outside the caught types are not
        /// returned to the caller as a failed task.
        /// </summary>
        public async void SetValue(SettingName settingName, string value)
        {
            // Access is checked before any parsing, so a denied request returns without examining
            // the value text at all.
            if (!await CanSetValue())
                return;

            // Only FormatException and OverflowException are swallowed. An int setting given
            // "99999999999" overflows int.Parse and is silently ignored.
            try
            {
            switch (settingName)
            {
                // String settings are assigned as given, with no parsing or validation here.
                case SettingName.SelectedLanguage:
                    SelectedLanguage = value;
                    break;

                case SettingName.NotificationsTimeout:
                    // Numeric settings must hold text that int.Parse accepts and flag settings
                    // text that bool.Parse accepts ("true" or "false" in any case). Anything else
                    // leaves the setting unchanged.
                    NotificationsTimeout = int.Parse(value);
                    break;

                case SettingName.ControllerListenerPort:
                    ListenerPort = int.Parse(value);
                    break;

                // Goes through SelectedAddress, so an address equal to the stored one results in
                // no write to the provider.
                case SettingName.ControllerListenerIp:
                    SelectedAddress = value;
                    break;

                case SettingName.Threshold:
                    Threshold = int.Parse(value);
                    break;

                case SettingName.SyncronizationTimeout:
                    SyncronizationTimeout = int.Parse(value);
                    break;

                case SettingName.IsReopenAttendanceModeOn:
                    IsReopenAttendanceModeOn = bool.Parse(value);
                    break;

                // Any string is accepted, including names not offered in BiometricModes such as
                // Default.
                case SettingName.BiometricMode:
                    SelectedBiometricMode = value;
                    break;

                case SettingName.IsNotificationsOn:
                    IsNotificationsOn = bool.Parse(value);
                    break;

                case SettingName.IsUseCardSlideModeOn:
                    IsUseCardSlideModeOn = bool.Parse(value);
                    break;

                case SettingName.IsSlowCardRollModeOn:
                    IsSlowCardRollModeOn = bool.Parse(value);
                    break;

                case SettingName.InstallOnlyRequiredUpdates:
                    InstallOnlyRequiredUpdates = bool.Parse(value);
                    break;

                case SettingName.UsePincodeAuthorization:
                    UsePincodeAuthorization = bool.Parse(value);
                    break;

                case SettingName.ControllersSyncronizationTimeout:
                    ControllersSyncronizationTimeout = int.Parse(value);
                    break;

                case SettingName.IsAutoStartupModeOn:
                    IsAutoStartupModeOn = bool.Parse(value);
                    break;

                // Setting names without a case fall through to here and change nothing, even
                // though access was already granted.
                default:
                    break;
            }
            }
            catch (Exception e) when (e is FormatException or OverflowException)
            {
            }
        }
    }
}
