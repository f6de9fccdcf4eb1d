/*
 * Exposes the login and notification flags to bindings, reading and writing them straight through
 * the settings provider and raising PropertyChanged on each set. The constructor subscribes to
 * setting updates first, then initializes the API client with the stored login, password and
 * timeout only when the initial login flag is true. A NotFoundException while reading that flag is
 * logged and skips client initialization. A NotFoundException from the first initialization
 * attempt triggers one retry with a fixed 30-second timeout.
 */
using System;
using Biometric.ApiClient;
using Biometric.Core.Interfaces;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Microsoft.Extensions.Logging;
using Biometric.Core.Exceptions;
using Biometric.Core.Enums;

namespace Biometric.Application.UI.Model
{
    public sealed class MainWindowModel : INotifyPropertyChanged
    {
        private readonly ISettingsProvider _settingsProvider;
        
        public bool IsLoggedIn
        {
            get
            {
                return _settingsProvider.IsSuccessfulInitialLogin;
            }
            set
            {
                // Written to the provider before notifying, so handlers that read the property see
                // the new value.
                _settingsProvider.IsSuccessfulInitialLogin = value;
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

        public event PropertyChangedEventHandler? PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string prop = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }

        public MainWindowModel(ILogger<MainWindowModel> logger, IClient client, ISettingsProvider settingsProvider)
        {
            _settingsProvider = settingsProvider;
            // Subscribed before either early return, so a later successful login still reaches
            // UpdateUserLoggedIn even when the client was not initialized here.
            _settingsProvider.SettingUpdatedNotification += UpdateUserLoggedIn;

            try
            {
                if (!_settingsProvider.IsSuccessfulInitialLogin)
                {
                    logger.LogWarning("Application not authorized on biometric server!");
                    return;
                }
            }
            catch (NotFoundException ex)
            {
                logger.LogWarning(ex, "Failed to authorize Application on biometric server");
                return;
            }

            try
            {
                client.Initialize(_settingsProvider.Login, _settingsProvider.Password, TimeSpan.FromSeconds(_settingsProvider.RequestTimeout));
            }
            catch (NotFoundException ex)
            {
                logger.LogWarning(ex, "Error occured while trying to initialize api client");
                // This retry sits outside any try, so a second failure propagates out of the
                // constructor.
                client.Initialize(_settingsProvider.Login, _settingsProvider.Password, TimeSpan.FromSeconds(30));
            }
        }

        internal void UpdateUserLoggedIn(SettingName name)
        {
            if (name != SettingName.IsSuccessfulInitialLogin)
            {
                return;
            }
            // Only a change to true raises IsLoggedIn; a change to false produces no notification
            // here.
            if (!_settingsProvider.IsSuccessfulInitialLogin)
            {
                return;
            }
            OnPropertyChanged(nameof(IsLoggedIn));
        }
    }
}
