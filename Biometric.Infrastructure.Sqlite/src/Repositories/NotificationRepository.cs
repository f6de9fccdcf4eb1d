/*
 * Reads recent notifications and stores new ones, with each call using its own context from the
 * factory. Save rejects an Id that already exists. It resolves the employee and controller to rows
 * already in the database by InternalId. Notifications whose stored controller is an N2k model are
 * skipped, and 0 is returned for them.
 */
using System;
using System.Linq;
using Biometric.Core.Exceptions;
using Biometric.Core.Interfaces.Repositories;
using Biometric.Core.Models;
using Microsoft.EntityFrameworkCore;

namespace Biometric.Infrastructure.Sqlite.Repositories;

/// <summary>
///     Репозиторий для уведомлений SQLite.
/// </summary>
public class NotificationRepository : INotificationRepository
{
    private readonly IDbContextFactory<ApplicationContext> contextFactory;

    public NotificationRepository(IDbContextFactory<ApplicationContext> contextFactory)
    {
        this.contextFactory = contextFactory;
    }

    /// <summary>
    ///     Возвращает список актуальных уведомлений за последние сутки.
    /// </summary>
    /// <returns>Список актуальных уведомлений.</returns>
    public System.Collections.Generic.IReadOnlyList<Notification> GetActualNotifications()
    {
        using ApplicationContext context = contextFactory.CreateDbContext();
        // All notifications are loaded into memory before the one-day filter runs against local
        // DateTime.Now. A notification stamped 23 hours ago is kept, one from 25 hours ago is
        // dropped, and the newest come first.
        return context.Notifications.AsNoTracking().Include(n => n.Employee).Include(n => n.Controller)
            .ToList().Where(n => DateTime.Now - n.DateTime < TimeSpan.FromDays(1)).OrderByDescending(n => n.DateTime)
            .ToList().AsReadOnly();
    }

    /// <summary>
    ///     Сохраняет уведомление в базу данных.
    /// </summary>
    /// <param name="notification">Уведомление.</param>
    /// <returns>ID уведомления.</returns>
    public int Save(Notification notification)
    {
        using ApplicationContext context = contextFactory.CreateDbContext();

        Notification? existingNotification = context.Notifications.FirstOrDefault(n => n.Id == notification.Id);
        if (existingNotification != null)
        {
            // An Id that is already stored is treated as an error, not as an update.
            throw new AlreadyExistsException(nameof(Notification), notification.Id);
        }

        Employee? employee = null;
        if (notification.Employee != null)
        {
            // If no stored employee has that InternalId, the notification is saved without an
            // employee.
            employee = context.Employees.FirstOrDefault(e => e.InternalId == notification.Employee.InternalId);
        }

        Controller? controller = null;
        if (notification.Controller != null)
        {
            controller = context.Controllers.FirstOrDefault(c => c.InternalId == notification.Controller.InternalId);
            // The argument's Controller is replaced with the stored one, or with null, even when
            // the method returns early below.
            notification.Controller = controller;
            if (controller != null && controller.ControllerModel == Core.Enums.ControllerModelEnum.N2k)
            {
                // A return value of 0 marks a notification that was not stored.
                return 0;
            }
        }

        existingNotification = new Notification
        {
            Id = notification.Id,
            DateTime = notification.DateTime,
            Controller = controller,
            Employee = employee,
            EventType = notification.EventType,
            AdditionalMessage = notification.AdditionalMessage
        };
        context.Notifications.Add(existingNotification);
        context.SaveChanges();
        return existingNotification.Id;
    }
}
