/*
 * An employee's attendance in a role, with open and close times, audit fields and a pushed flag.
 * InternalId is the local key and Id is the remote identity. An incoming copy with the same Id is
 * checked with HasChanges and merged with ApplyChanges.
 */
using System;

namespace Biometric.Application.Core.Entity.Models;

public class Attendance : IEntity
{
    public int InternalId { get; set; }
    /// <summary>
    /// Id from remote database (Contoller-System database)
    /// </summary>
    public int Id { get; set; }
    public Employee Employee { get; set; }
    public Role Role { get; set; }
    public DateTimeOffset OpenTime { get; set; }
    public DateTimeOffset? CloseTime { get; set; }
    public DateTimeOffset? CreateTime { get; set; }
    public DateTimeOffset? EditTime { get; set; }
    public int? EditEmployee {  get; set; }
    public bool IsPushedToAcs { get; set; }

    /// <summary>
    /// Copies every field except InternalId and Id, so the row keeps both identities. The argument
    /// must be exactly Attendance, not a subclass, or ArgumentException is thrown.
    /// </summary>
    public IEntity ApplyChanges(IEntity entity)
    {
        if (entity.GetType() != typeof(Attendance)) throw new ArgumentException("Wrong entity type");
        var att = (Attendance)entity;
        Employee = att.Employee;
        Role = att.Role;
        OpenTime = att.OpenTime;
        CloseTime = att.CloseTime;
        IsPushedToAcs = att.IsPushedToAcs;
        CreateTime = att.CreateTime;
        EditTime = att.EditTime;
        EditEmployee = att.EditEmployee;
        return this;

    }

    /// <summary>
    /// Employee and Role are compared by reference, and InternalId is compared as well. For
    /// example, a downloaded copy with InternalId 0 against a stored row with 5 counts as changed
    /// even when all other fields match.
    /// </summary>
    public bool HasChanges(IEntity entity)
    {
        if (entity.GetType() != typeof(Attendance)) throw new ArgumentException("Wrong entity type");
        var att = (Attendance)entity;
        return att.Id == Id
            && (att.InternalId != InternalId 
            || att.Employee != Employee 
            || att.Role != Role 
            || att.OpenTime != OpenTime 
            || att.CloseTime != CloseTime
            || att.CreateTime != CreateTime
            || att.EditTime != EditTime
            || att.EditEmployee != EditEmployee
            || att.IsPushedToAcs != IsPushedToAcs);
    }
    public override string ToString()
    {
        return $"({InternalId} : {Id}) of employee {Employee}, from {OpenTime}";
    }
}
