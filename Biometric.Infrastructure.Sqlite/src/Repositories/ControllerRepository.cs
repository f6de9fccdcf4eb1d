/*
 * Reads, soft-deletes and upserts controllers, creating a new context from the factory in every
 * method. Every read except GetControllerByExternalId uses AsNoTracking and loads the License and
 * ControllerGroup navigations. Save matches an incoming controller to a stored one by ExternalId
 * and links it to an existing License and to an existing or newly created ControllerGroup. It
 * returns the InternalId of the saved row.
 */
using Biometric.Core.Exceptions;
using Biometric.Core.Interfaces.Repositories;
using Biometric.Core.Models;
using Microsoft.EntityFrameworkCore;

namespace Biometric.Infrastructure.Sqlite.Repositories;

public class ControllerRepository : IControllerRepository
{
    private readonly IDbContextFactory<ApplicationContext> _contextFactory;

    public ControllerRepository(IDbContextFactory<ApplicationContext> contextFactory)
    {
        _contextFactory = contextFactory;
    }

    public void DeleteControllerByInternalId(int internalId)
    {
        var context = _contextFactory.CreateDbContext();
        // The row is only flagged IsDeleted, so it stays in the table and GetAllControllers still
        // returns it.
        var controller = context.Controllers.FirstOrDefault(c => c.InternalId == internalId);
        if (controller == null)
            throw new NotFoundException(nameof(Controller), internalId);
        controller.IsDeleted = true;
        context.SaveChanges();
    }

    public IReadOnlyList<Controller> GetAllControllers()
    {
        var context = _contextFactory.CreateDbContext();
        // No filter is applied, so disabled and soft-deleted controllers are included.
        var controllers = context.Controllers.AsNoTracking()
                            .Include(c => c.License)
                            .Include(c => c.ControllerGroup)
                            .ToList();

        return controllers.AsReadOnly();
    }

    public IReadOnlyList<Controller> GetEnabledCoontrollers()
    {
        var context = _contextFactory.CreateDbContext();
        var controllers = context.Controllers.AsNoTracking()
                            .Include(c => c.License)
                            .Include(c => c.ControllerGroup)
                                .Where(c => c.IsEnabled && !c.IsDeleted)
                            .ToList();

        return controllers.AsReadOnly();
    }

    public Controller GetControllerByExternalId(int externalId)
    {

        var context = _contextFactory.CreateDbContext();
        // The groups and their controllers are loaded into the same tracking context first. EF
        // Core's relationship fixup then fills the Controllers collection of the returned
        // controller's group. The returned entity stays tracked, and its License is not loaded.
        var groups = context.ControllerGroups.Include(cg => cg.Controllers)
            .ToList();
        var controller = context.Controllers
                    .Include(c => c.ControllerGroup)
                    .FirstOrDefault(c => c.ExternalId == externalId);
        if (controller == null)
            throw new NotFoundException(nameof(Controller), externalId);

        return controller;
    }

    public Controller GetControllerByInternalId(int internalId)
    {
        var context = _contextFactory.CreateDbContext();
        var controller = context.Controllers.AsNoTracking()
                    .Include(c => c.License)
                    .Include(c => c.ControllerGroup)
                    .FirstOrDefault(c => c.InternalId == internalId);
        if (controller == null)
            throw new NotFoundException(nameof(Controller), internalId);

        return controller;
    }

    public int Save(Controller controller)
    {
        var context = _contextFactory.CreateDbContext();
        // Matching is by ExternalId, not InternalId, so an incoming controller whose ExternalId is
        // not stored becomes a new row even if it carries an InternalId. IsEnabled is copied only
        // when an existing row is updated.
        var existingController = context.Controllers
                                .Include(c => c.License)
                                .Include(c => c.ControllerGroup).FirstOrDefault(c => c.ExternalId == controller.ExternalId);
        if (existingController == null)
        {
            existingController = new Controller
            {
                ExternalId = controller.ExternalId,
                ControllerModel = controller.ControllerModel,
                Settings = controller.Settings,
                Title = controller.Title,
                WorkingMode = controller.WorkingMode,
            };
            context.Controllers.Add(existingController);
        }
        else
        {
            existingController.ExternalId = controller.ExternalId;
            existingController.ControllerModel = controller.ControllerModel;
            existingController.Settings = controller.Settings;
            existingController.IsEnabled = controller.IsEnabled;
            existingController.Title = controller.Title;
            existingController.WorkingMode = controller.WorkingMode;
        }
        // The License must already exist: Find looks up its Id, and a missing one throws
        // NotFoundException, while a null incoming License clears the link. Total and Used are
        // then copied from the incoming license onto the stored one.
        existingController.License = controller.License is not null
                                        ? context.Licenses.Find(controller.License.Id) ?? throw new NotFoundException(nameof(License), controller.License.Id)
                                        : null;
        if (existingController.License is not null)
        {
            existingController.License.Total = controller.License!.Total;
            existingController.License.Used = controller.License!.Used;
        }
        // A group Id with no stored group gives null here. The block below then creates a new
        // group that takes only ExternalId, Name and IsDeleted from the incoming one. A null
        // incoming group clears the link.
        existingController.ControllerGroup = controller.ControllerGroup is not null
                                        ? context.ControllerGroups.Include(cg=>cg.Controllers).FirstOrDefault(cg => cg.Id == controller.ControllerGroup.Id)
                                        : null;
        if (controller.ControllerGroup is not null)
        {
            if (existingController.ControllerGroup is null)
            {
                existingController.ControllerGroup = new ControllerGroup();
                existingController.ControllerGroup.ExternalId = controller.ControllerGroup.ExternalId;
                context.ControllerGroups.Add(existingController.ControllerGroup);
            }

            existingController.ControllerGroup.Name = controller.ControllerGroup.Name;
            existingController.ControllerGroup.IsDeleted = controller.ControllerGroup.IsDeleted;
        }

        context.SaveChanges();
        // InternalId is read after SaveChanges, which is when EF Core fills in store-generated
        // keys for added rows, so a new controller returns its assigned id.
        return existingController.InternalId;
    }
}
