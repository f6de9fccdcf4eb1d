/*
 * A notification of an event type for an employee at a controller, with a DateTime timestamp. Id
 * is its only identifier, and copies are matched and merged by Id like the other entities.
 */
using System;

namespace Biometric.Application.Core.Entity.Models;

public class Notification : IEntity
{
    /// <summary>
    /// The only one id for the Notification -- the incremental for the convinens
    /// </summary>
    public int Id { get; set; }
    public Employee Employee { get; set; }
    public Controller Controller { get; set; }
    public NotificationEventType EventType { get; set; }
    public DateTime DateTime {  get; set; }

    /// <summary>
    /// Copies every field except Id.
    /// </summary>
    public IEntity ApplyChanges(IEntity entity)
    {
        if (entity.GetType() != typeof(Notification)) throw new ArgumentException("Wrong entity type");
        var notification = (Notification)entity;
        Employee = notification.Employee;
        Controller = notification.Controller;
        EventType = notification.EventType;
        DateTime = notification.DateTime;
        return this;
    }

    /// <summary>
    /// Employee and Controller are compared by reference, so a separately loaded copy with equal
    /// data still reports a change. DateTime equality compares ticks and ignores Kind.
    /// </summary>
    public bool HasChanges(IEntity entity)
    {
        if (entity.GetType() != typeof(Notification)) throw new ArgumentException("Wrong entity type");
        var notification = (Notification)entity;
        return notification.Id == Id
            && (notification.Employee != Employee
            || notification.Controller != Controller
            || notification.EventType != EventType
            || notification.DateTime != DateTime);
    }
}
