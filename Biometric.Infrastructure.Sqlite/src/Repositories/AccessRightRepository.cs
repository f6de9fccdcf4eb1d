/*
 * Inserts or updates an access right keyed by Id. The context is created once per repository
 * instance and kept for its whole lifetime, so entities loaded by one Save call stay tracked for
 * the next.
 */
using Biometric.Core.Interfaces.Repositories;
using Biometric.Core.Models;
using Microsoft.EntityFrameworkCore;

namespace Biometric.Infrastructure.Sqlite.Repositories
{
    public class AccessRightRepository : IAccessRightRepository
    {
        private readonly ApplicationContext _context;
        public AccessRightRepository(IDbContextFactory<ApplicationContext> contextFactory)
        {
            _context = contextFactory.CreateDbContext();
        }

        /// <summary>
        /// Save <see cref="AccessRight"/> into the database
        /// </summary>
        public void Save(AccessRight accessRight)
        {
            // A row found here is tracked, so SaveChanges detects the two assignments below and
            // writes them as an update.
            var acc = _context.AccessRights.FirstOrDefault(a => a.Id == accessRight.Id);
            if (acc is null)
            {
                // A new entity is built instead of adding the caller's object, so the argument
                // never becomes tracked by this context.
                acc = new AccessRight
                {
                    Id = accessRight.Id,
                    Mode = accessRight.Mode,
                    Description = accessRight.Description
                };
                _context.AccessRights.Add(acc);
            }
            else
            {
                acc.Mode = accessRight.Mode;
                acc.Description = accessRight.Description;
            }

            _context.SaveChanges();
        }
    }
}
