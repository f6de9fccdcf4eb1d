/*
 * Exposes an Entity Framework Core set for each stored entity type, plus synchronous and
 * asynchronous saves. Changes made to these sets are written to the database only when one of the
 * save methods is called.
 */
using Biometric.Application.Core.Entity.Models;
using Microsoft.EntityFrameworkCore;

namespace Biometric.Application.Core.Entity
{
	public interface IApplicationContext
	{
        DbSet<AccessRight> AccessRights { get; set; }
        DbSet<Attendance> Attendances { get; set; }
        DbSet<Controller> Controllers { get; set; }
        DbSet<Employee> Employees { get; set; }
        DbSet<Face> Faces { get; set; }
        DbSet<Fingerprint> Fingerprints { get; set; }
        DbSet<License> Licenses { get; set; }
        DbSet<Notification> Notifications { get; set; }
        DbSet<Role> Roles { get; set; }
        DbSet<Setting> Settings { get; set; }

        void SaveChanges();
        Task SaveChangesAsync();
    }
}
