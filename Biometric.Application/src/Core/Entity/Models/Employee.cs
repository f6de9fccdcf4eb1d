/*
 * An employee with a card, PIN code, name, deleted flag, optional base role and list of roles. As
 * with the other entities, an incoming copy is matched by Id, checked with HasChanges and merged
 * with ApplyChanges.
 */
using System;
using System.Collections.Generic;

namespace Biometric.Application.Core.Entity.Models;

public class Employee : IEntity
{
    public int InternalId { get; set; }
    public int Id { get; set; }
    public string Card {  get; set; }
    public string Pincode { get; set; }
    public string Name { get; set; }
    public bool IsDeleted { get; set; }
    public int? BaseRole { get; set; }

    public List<Role> Roles { get; set; }

    /// <summary>
    /// Roles is compared by list reference, so two separately built lists holding the same roles
    /// count as a change. A differing InternalId also counts as a change.
    /// </summary>
    public bool HasChanges(IEntity entity)
    {
        if (entity.GetType() != typeof(Employee)) throw new ArgumentException("Wrong entity type");
        var employee = (Employee)entity;
        return  employee.Id == Id  
            && (employee.InternalId != InternalId 
            || employee.Card != Card
            || employee.Name != Name 
            || employee.Pincode != Pincode
            || employee.IsDeleted != IsDeleted
            || employee.BaseRole != BaseRole
            || employee.Roles != Roles);
    }

    /// <summary>
    /// Replaces Roles with the incoming list instance instead of merging entries. Id and InternalId
    /// stay unchanged.
    /// </summary>
    public IEntity ApplyChanges(IEntity entity)
    {
        if (entity.GetType() != typeof(Employee)) throw new ArgumentException("Wrong entity type");
        var employee = (Employee)entity;
        Card = employee.Card;
        Pincode = employee.Pincode;
        Name = employee.Name;
        IsDeleted = employee.IsDeleted;
        Roles = employee.Roles;
        BaseRole = employee.BaseRole;
        return this;

    }

    public override string ToString()
    {
        return $"{Name} ({InternalId} : {Id})";
    }
}
