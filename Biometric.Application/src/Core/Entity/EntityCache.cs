/*
 * A plain holder with one mutable list per entity type, mirroring the DbSets of
 * ApplicationContext. It has no behaviour of its own, and nothing here loads or synchronizes the
 * lists.
 */
using Biometric.Application.Core.Entity.Models;
using System.Collections.Generic;

namespace Biometric.Application.Core.Entity;

public sealed class EntityCache
{
    /// <summary>
    /// Every list stays null until a caller assigns it.
    /// </summary>
    public List<Setting> Settings { get; set; }
    public List<Fingerprint> Fingerprints { get; set; }
    public List<Employee> Employees { get; set; }
    public List<Face> Faces { get; set; }
    public List<Role> Roles { get; set; }
    public List<Models.Controller> Controllers { get; set; }
    public List<Attendance> Attendances { get; set; }
    public List<License> Licenses { get; set; }
    public List<Notification> Notifications { get; set; }

    public List<AccessRight> AccessRights { get; set; }
}
