/*
 * Records and sends notifications. Each SendNotification overload takes a NotificationEventType
 * plus at most one Employee, Controller or extra text, matching the nullable fields of
 * Notification. No overload takes two of these, so one call cannot attach both an employee and a
 * controller.
 */
using Biometric.Core.Enums;
using Biometric.Core.Models;

namespace Biometric.Core.Interfaces;

public interface INotificationService
{
    /// <summary>
    /// Добавить в базу и послать оопвещение.
    /// </summary>
    /// <param name="eventType">Тип уведомления</param>
    void SendNotification(NotificationEventType eventType);

    /// <summary>
    /// Добавить в базу и послать оопвещение.
    /// </summary>
    /// <param name="eventType">Тип уведомления</param>
    void SendNotification(NotificationEventType eventType, Employee employee);

    /// <summary>
    /// Добавить в базу и послать оопвещение.
    /// </summary>
    /// <param name="eventType">Тип уведомления</param>
    void SendNotification(NotificationEventType eventType, Controller controller);

    /// <summary>
    /// Добавить в базу и послать оопвещение.
    /// </summary>
    /// <param name="eventType">Тип уведомления</param>
    void SendNotification(NotificationEventType eventType, string additionalMessage);
}
