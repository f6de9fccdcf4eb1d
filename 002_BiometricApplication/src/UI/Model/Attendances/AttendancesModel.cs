using Biometric.Application.Core.Entity;
using Biometric.Application.Core.Entity.Models;
using System;
using System.Collections.Generic;

namespace Biometric.Application.UI.Model.Attendances
{
    /// <summary>
    /// Forwards only attendance changes from the entity provider to EntityChanged; dispose it to
    /// unsubscribe.
    /// </summary>
    public class AttendancesModel : IDisposable
    {
        private readonly IEntityProvider _entityProvider;

        public Action<Attendance, EntityChangedEventType> EntityChanged { get; set; }

        /// <summary>
        /// Queries the provider on every read rather than caching.
        /// </summary>
        public IEnumerable<Attendance> Attendances => _entityProvider.GetAttendances();

        public AttendancesModel(IEntityProvider entityProvider)
        {
            _entityProvider = entityProvider;
            _entityProvider.EntityChanged += OnEntityChanged;
        }

        private void OnEntityChanged(IEntity entity, EntityChangedEventType type)
        {
            if (entity is not Attendance attendance) return;
            EntityChanged?.Invoke(attendance, type);
        }

        public void Dispose()
        {
            _entityProvider.EntityChanged -= OnEntityChanged;
        }
    }
}
