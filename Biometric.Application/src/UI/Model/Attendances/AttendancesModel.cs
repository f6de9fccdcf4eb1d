using Biometric.Application.UI.ViewModel.Attendances;
using Biometric.Core.Enums;
using Biometric.Core.Interfaces;
using Biometric.Core.Interfaces.Repositories;
using Biometric.Core.Models;
using System;
using System.Collections.Generic;

namespace Biometric.Application.UI.Model.Attendances
{
    /// <summary>
    /// Forwards each attendance of a data download to EntityChanged and refreshes the list; dispose
    /// it to unsubscribe.
    /// </summary>
    public class AttendancesModel : PropertyChangedNotificator, IDisposable
    {
        private readonly IAttendanceRepository _attendanceRepository;
        private readonly ISettingsProvider _settingsProvider;
        private AttendncesFilterType _filter = AttendncesFilterType.All;

        public Action<Attendance, ModelChangedEventType> EntityChanged { get; set; }

        /// <summary>
        /// Which attendances Attendances holds: the open ones, the closed ones or all.
        /// </summary>
        public AttendncesFilterType Filter
        {
            get => _filter;
            set
            {
                _filter = value;
                OnPropertyChanged(nameof(Filter));
                OnPropertyChanged(nameof(Attendances));
            }
        }

        /// <summary>
        /// Queries the store on every read rather than caching.
        /// </summary>
        public IEnumerable<Attendance> Attendances => _attendanceRepository.GetAllAttendances()
            .Where(a => Filter == AttendncesFilterType.All || (a.CloseTime is null) == (Filter == AttendncesFilterType.Opened));

        public AttendancesModel(IAttendanceRepository attendanceRepository, ISettingsProvider settingsProvider)
        {
            _attendanceRepository = attendanceRepository;
            _settingsProvider = settingsProvider;
            _settingsProvider.SettingUpdatedNotification += OnSettingUpdated;
        }

        // A data download ends by writing its time: its attendances are announced as changed.
        private void OnSettingUpdated(SettingName name)
        {
            if (name != SettingName.LastDbDataUpdateTime) return;
            foreach (var attendance in Attendances)
                EntityChanged?.Invoke(attendance, ModelChangedEventType.Changed);
            OnPropertyChanged(nameof(Attendances));
        }

        public void Dispose()
        {
            _settingsProvider.SettingUpdatedNotification -= OnSettingUpdated;
        }
    }
}
