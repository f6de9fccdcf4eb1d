/*
 * Stores every notification, with or without an employee, a controller or an extra message, in the
 * repository and logs it. All four overloads end in Send.
 */
using Biometric.Core.Enums;
using Biometric.Core.Interfaces;
using Biometric.Core.Interfaces.Repositories;
using Biometric.Core.Models;
using Microsoft.Extensions.Logging;

namespace Biometric.Application.Core.Services;

/// <summary>
/// Keeps each notification in the local store, where the notifications screen reads the last ones.
/// </summary>
public sealed class NotificationService : INotificationService
{
    private readonly ILogger<NotificationService> _logger;
    private readonly INotificationRepository _notificationRepository;

    public NotificationService(ILogger<NotificationService> logger, INotificationRepository notificationRepository)
    {
        _logger = logger;
        _notificationRepository = notificationRepository;
    }

    /// <summary>
    /// This overload leaves Employee, Controller and AdditionalMessage unset.
    /// </summary>
    public void SendNotification(NotificationEventType eventType) => Send(new Notification { EventType = eventType });

    public void SendNotification(NotificationEventType eventType, Employee employee) => Send(new Notification { EventType = eventType, Employee = employee });

    public void SendNotification(NotificationEventType eventType, Controller controller) => Send(new Notification { EventType = eventType, Controller = controller });

    public void SendNotification(NotificationEventType eventType, string additionalMessage) => Send(new Notification { EventType = eventType, AdditionalMessage = additionalMessage });

    private void Send(Notification notification)
    {
        // The time is stamped here in local time, so every stored notification carries the moment
        // it was sent.
        notification.DateTime = DateTime.Now;
        _notificationRepository.Save(notification);
        // Only the type and the extra message are logged; the employee or controller appears only
        // in the stored notification.
        _logger.LogInformation("Notification {type}: {message}", notification.EventType, notification.AdditionalMessage);
    }
}
