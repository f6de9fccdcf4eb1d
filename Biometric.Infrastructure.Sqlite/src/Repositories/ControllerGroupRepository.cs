/*
 * Reads and saves controller groups through one context that is created in the constructor and
 * kept for the life of the repository, so every call shares its change tracker. Reads use
 * AsNoTracking and load each group's Controllers. Save loads the tracked group, or adds one with
 * the given Id, and rebuilds its controller list.
 */
using Biometric.Core.Exceptions;
using Biometric.Core.Interfaces.Repositories;
using Biometric.Core.Models;
using Microsoft.EntityFrameworkCore;

namespace Biometric.Infrastructure.Sqlite.Repositories;

public class ControllerGroupRepository : IControllerGroupRepository
{
    private readonly ApplicationContext _context;

    public ControllerGroupRepository(IDbContextFactory<ApplicationContext> factory)
    {
        _context = factory.CreateDbContext();
    }
    public IReadOnlyList<ControllerGroup> GetControllerGroups()
    {
        var groups = _context.ControllerGroups.AsNoTracking()
            .Include(cg => cg.Controllers)
            .Where(cg => !cg.IsDeleted)
            .ToList();

        return groups.AsReadOnly();
    }

    public ControllerGroup GetGroupByControllerId(int controllerInternalId)
    {
        // Returns the first group whose Controllers contain the given InternalId, without
        // filtering on IsDeleted.
        var group = _context.ControllerGroups.AsNoTracking()
            .Include(cg => cg.Controllers)
            .FirstOrDefault(cg => cg.Controllers.Any(c => c.InternalId == controllerInternalId));
        if (group == null)
            throw new NotFoundException(nameof(ControllerGroup), controllerInternalId);
        
        return group;
    }

    public ControllerGroup GetGroupById(int groupId)
    {
        var group = _context.ControllerGroups.AsNoTracking()
            .Include(cg => cg.Controllers)
            .FirstOrDefault(cg=>cg.Id == groupId);
        if (group == null)
            throw new NotFoundException(nameof(ControllerGroup), groupId);

        return group;
    }

    public void Save(ControllerGroup controllerGroup)
    {
        var existingGroup = _context.ControllerGroups.Include(cg => cg.Controllers)
                    .FirstOrDefault(g => g.Id == controllerGroup.Id);
        if (existingGroup == null)
        {
            existingGroup = new ControllerGroup { Id = controllerGroup.Id };
            _context.ControllerGroups.Add(existingGroup);
        }
        existingGroup.Name = controllerGroup.Name;
        existingGroup.IsDeleted = controllerGroup.IsDeleted;
        // The new list holds the stored Controller entities whose InternalId appears in the
        // incoming group. Incoming controller objects are matched only by id and are never
        // attached themselves, and ids with no stored controller are dropped.
        existingGroup.Controllers = _context.Controllers.ToList()
                        .Where(c => controllerGroup.Controllers.Any(cfg => cfg.InternalId == c.InternalId))
                        .ToList();
                    
        _context.SaveChanges();
    }
}
