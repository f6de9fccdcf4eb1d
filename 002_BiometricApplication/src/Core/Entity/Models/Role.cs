using System;
using System.Collections.Generic;

namespace Biometric.Application.Core.Entity.Models;

/// <summary>
/// Keyed by Id. Employees is neither compared nor copied.
/// </summary>
public class Role: IEntity
{
    public int Id { get; set; }
    public string Name {  get; set; }
    public List<Employee> Employees { get; set; }
    public List<AccessRight> AccessRights { get; set; }
    public int MaxAttendanceDuration {  get; set; }


    public bool HasChanges(IEntity entity)
    {
        if (entity.GetType() != typeof(Role)) throw new ArgumentException("Wrong entity type");
        var role = (Role)entity;
        // AccessRights is not compared here but is copied in ApplyChanges, so a change to rights
        // alone is not detected.
        return  role.Id == Id
            && (role.Name != Name
            || role.MaxAttendanceDuration != MaxAttendanceDuration); 
    }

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
