/*
 * A role with a name, a maximum attendance duration, and collections of employees and access
 * rights. It is matched to incoming copies by Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Biometric.Application.Core.Entity.Models;

public class Role: IEntity
{
    public int Id { get; set; }
    public string Name {  get; set; }
    public List<Employee> Employees { get; set; }
    public List<AccessRight> AccessRights { get; set; }
    public int MaxAttendanceDuration {  get; set; }


    /// <summary>
    /// SequenceEqual is order-sensitive, so rights [1, 2] against [2, 1] count as a change. A null
    /// list is treated as empty, so null against an empty list counts as equal. Employees is not
    /// compared.
    /// </summary>
    public bool HasChanges(IEntity entity)
    {
        if (entity.GetType() != typeof(Role)) throw new ArgumentException("Wrong entity type");
        var role = (Role)entity;
        // AccessRights is compared by their ids here and copied in ApplyChanges, so a change to rights
        // alone is detected.
        return  role.Id == Id
            && (role.Name != Name
            || role.MaxAttendanceDuration != MaxAttendanceDuration
            || !(role.AccessRights ?? new List<AccessRight>()).Select(a => a.Id).SequenceEqual((AccessRights ?? new List<AccessRight>()).Select(a => a.Id))); 
    }

    /// <summary>
    /// Employees is left untouched, so role membership is not synced through this method.
    /// </summary>
    public IEntity ApplyChanges(IEntity entity)
    {
        if (entity.GetType() != typeof(Role)) throw new ArgumentException("Wrong entity type");
        var role = (Role)entity;
        Name = role.Name;
        AccessRights =role.AccessRights;
        MaxAttendanceDuration = role.MaxAttendanceDuration;
        return this;
    }
}
