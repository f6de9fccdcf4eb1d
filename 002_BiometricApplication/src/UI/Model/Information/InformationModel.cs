using Biometric.Application.Core;
using Biometric.Application.Core.Entity;
using Biometric.Application.Core.Entity.Models;
using Biometric.Application.Core.Services;
using Biometric.Application.Core.Services.Updater;
using Biometric.Application.Core.Settings;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Biometric.Application.UI.Model.Information
{
    /// <summary>
    /// Desktop model for licence and synchronisation details; subscribes to settings and entity
    /// changes in the constructor, so it must be disposed to drop those handlers.
    /// </summary>
    public sealed class InformationModel : PropertyChangedNotificator, IDisposable
    {
        private readonly ILogger<InformationModel> _logger;
        private readonly IEntityProvider _entityProvider;
        private readonly DataUpdaterService _dataUpdater;
        private readonly ApplicationUpdater _applicationUpdater;
        private readonly SettingsProvider _settingsProvider;

        public bool IsUpdateAvaible => _applicationUpdater.IsUpdateAvaibleToDownload;

        public DateTime LastSynchronizationDateTime => _settingsProvider.LastDbDataUpdateTime;

        /// <summary>
        /// Materialises a new read-only list on every read, so bindings see current licences after
        /// a change notification.
        /// </summary>
        public IReadOnlyCollection<License> Licenses => _entityProvider.GetLicenses().ToList().AsReadOnly();

        public InformationModel(
            ILogger<InformationModel> logger,
            IEntityProvider entityProvider,
            DataUpdaterService dataUpdater,
            ApplicationUpdater applicationUpdater,
            SettingsProvider settingsProvider)
        {
            _logger = logger;
            _entityProvider = entityProvider;
            _dataUpdater = dataUpdater;
            _applicationUpdater = applicationUpdater;
            _settingsProvider = settingsProvider;

            _settingsProvider.SettingUpdatedNotification += OnSettingUpdated;
            _entityProvider.EntityChanged += OnEntityChanged;
        }

        private void OnEntityChanged(IEntity entity, EntityChangedEventType type)
        {
            // Only licence changes matter here; any other entity change raises no notification.
            if (entity is not License license) return;

            OnPropertyChanged(nameof(Licenses));
        }

        private void OnSettingUpdated(SettingName name)
        {
            // Only the last synchronisation time setting refreshes the bound value.
            if (name != SettingName.LastDbDataUpdateTime) return;

            OnPropertyChanged(nameof(LastSynchronizationDateTime));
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
            }
            else
            {
                await _applicationUpdater.DownloadAndInstall(true);
            }
        }

        /// <summary>
        /// Unsubscribes the handlers added in the constructor so the providers no longer hold this
        /// model.
        /// </summary>
        public void Dispose()
        {
            _logger.LogDebug("Dispoing...");

            _settingsProvider.SettingUpdatedNotification -= OnSettingUpdated;
            _entityProvider.EntityChanged -= OnEntityChanged;
        }
    }
}
