using System.Collections.Generic;
using Biometric.Core.Interfaces.Repositories;
using Biometric.Core.Models;

namespace Biometric.Application.UI.Model
{
    public sealed class NotificationsModel
    {
        private readonly INotificationRepository _notificationRepository;
        /// <summary>
        /// The last day's notifications, newest first, read from the store on each access, so a re-read binding sees current data.
        /// </summary>
        public IEnumerable<Notification> Notifications => _notificationRepository.GetActualNotifications();

        public NotificationsModel()
        {
            _notificationRepository = ServiceProvider.GetService<INotificationRepository>();
        }
    }
}
