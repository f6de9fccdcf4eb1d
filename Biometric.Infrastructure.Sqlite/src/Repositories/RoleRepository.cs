/*
 * Upserts a role and replaces its set of access rights. A single context is created in the
 * constructor and kept for the repository's lifetime, so entities tracked by one `Save` stay
 * tracked for later calls.
 */
using Biometric.Core.Interfaces.Repositories;
using Biometric.Core.Models;
using Biometric.Infrastructure.Sqlite;
using Microsoft.EntityFrameworkCore;

namespace Biometric.Infrastructure.Sqlite.Repositories
{
    public class RoleRepository : IRoleRepository
    {
        private readonly ApplicationContext _context;

        public RoleRepository(IDbContextFactory<ApplicationContext> contextFactory)
        {
            _context = contextFactory.CreateDbContext();
        }

        public void Save(Role role)
        {
            // `AccessRights` are loaded so the existing links are known when the collection is
            // reassigned below.
            var role1 = _context.Roles.Include(r => r.AccessRights).FirstOrDefault(r => r.Id == role.Id);
            if (role1 == null)
            {
                // A new entity is built from the scalar fields instead of adding `role` itself, so
                // the caller's `AccessRights` objects are never attached.
                role1 = new()
                {
                    Id = role.Id,
                    MaxAttendanceDuration = role.MaxAttendanceDuration,
                    Name = role.Name,
                    Uuid = role.Uuid,
                };
                _context.Roles.Add(role1);
            }
            else
            {
                role1.MaxAttendanceDuration = role.MaxAttendanceDuration;
                role1.Name = role.Name;
                role1.Uuid = role.Uuid;
            }
            var accessRightsToUpdate = role.AccessRights.Select(r => r.Id).ToList();
            // The links become exactly the stored rights whose `Id` appears in
            // `role.AccessRights`. Ids with no row are dropped silently: given Ids 1, 2 and 9 with
            // no right 9 stored, the role ends up linked to 1 and 2.
            role1.AccessRights = _context.AccessRights.Where(a => accessRightsToUpdate.Contains(a.Id)).ToList();
            _context.SaveChanges();
        }
        
    }
}
