/*
 * Contract for reading current Notification records and saving one, which returns an int.
 */
using Biometric.Core.Models;

namespace Biometric.Core.Interfaces.Repositories;

public interface INotificationRepository
{
    IReadOnlyList<Notification> GetActualNotifications();

    int Save(Notification notification);
}
