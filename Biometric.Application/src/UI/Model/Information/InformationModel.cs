using Biometric.Application.Interfaces;
using Biometric.Application.Services;
using Biometric.Core.Enums;
using Biometric.Core.Interfaces;
using Biometric.Core.Interfaces.Repositories;
using Biometric.Core.Models;
using Biometric.UI.Common;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Biometric.Application.UI.Model.Information
{
    /// <summary>
    /// Desktop model for licence and synchronisation details; subscribes to settings changes in
    /// the constructor, so it must be disposed to drop that handler.
    /// </summary>
    public sealed class InformationModel : PropertyChangedNotificator, IDisposable
    {
        private readonly ILogger<InformationModel> _logger;
        private readonly ILicenseRepository _licenseRepository;
        private readonly DataUpdaterService _dataUpdater;
        private readonly IApplicationUpdater _applicationUpdater;
        private readonly ISettingsProvider _settingsProvider;

        public bool IsUpdateAvaible => _applicationUpdater.IsUpdateAvaibleToDownload;

        public DateTime LastSynchronizationDateTime => _settingsProvider.LastDbDataUpdateTime;

        /// <summary>
        /// Read from the store on every read, so bindings see current licences after a change
        /// notification.
        /// </summary>
        public IReadOnlyCollection<License> Licenses => _licenseRepository.GetAllLicenses();

        public ICommand SynchronizeCommand => new AsyncRelayCommand<object>(_ => StartSynchronization());
        public ICommand CheckForUpdatesCommand => new AsyncRelayCommand<object>(_ => CheckForUpdates());

        public InformationModel(
            ILogger<InformationModel> logger,
            ILicenseRepository licenseRepository,
            DataUpdaterService dataUpdater,
            IApplicationUpdater applicationUpdater,
            ISettingsProvider settingsProvider)
        {
            _logger = logger;
            _licenseRepository = licenseRepository;
            _dataUpdater = dataUpdater;
            _applicationUpdater = applicationUpdater;
            _settingsProvider = settingsProvider;

            _settingsProvider.SettingUpdatedNotification += OnSettingUpdated;
        }

        private void OnSettingUpdated(SettingName name)
        {
            // Only the last synchronisation time setting, written when a data download ends, refreshes
            // the bound values.
            if (name != SettingName.LastDbDataUpdateTime) return;

            OnPropertyChanged(nameof(LastSynchronizationDateTime));
            OnPropertyChanged(nameof(Licenses));
        }

        internal async Task StartSynchronization()
        {
            await _dataUpdater.UpdateData(true);
        }

        /// <summary>
        /// First call only checks for an update; once one is known to be available, the next call
        /// downloads and installs it.
        /// </summary>
        public async Task CheckForUpdates()
        {
            if (!IsUpdateAvaible)
            {
                await _applicationUpdater.IsUpdateAvaible();
                OnPropertyChanged(nameof(IsUpdateAvaible));
            }
            else
            {
                await _applicationUpdater.DownloadAndInstall(true);
            }
        }

        /// <summary>
        /// Unsubscribes the handler added in the constructor so the provider no longer holds this
        /// model.
        /// </summary>
        public void Dispose()
        {
            _logger.LogDebug("Dispoing...");

            _settingsProvider.SettingUpdatedNotification -= OnSettingUpdated;
        }
    }
}
