using System.Collections.Generic;
using Biometric.Application.Core.Entity;
using Biometric.Application.Core.Entity.Models;

namespace Biometric.Application.UI.Model
{
    public sealed class NotificationsModel
    {
        private readonly IEntityProvider _entityProvider;
        /// <summary>
        /// Read from the provider on each access, so a re-read binding sees current data.
        /// </summary>
        public IEnumerable<Notification> Notifications => _entityProvider.GetNotifications();

        public NotificationsModel()
        {
            _entityProvider = ServiceProvider.GetService<IEntityProvider>();
        }
    }
}
