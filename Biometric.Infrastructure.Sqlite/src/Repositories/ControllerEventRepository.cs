/*
 * Reads and writes controller events through EF Core, opening a fresh context from the injected
 * factory on every call and disposing it in a finally block. Events belong to a controller by its
 * ExternalId, but callers pass the controller's InternalId to the pending-event reads. Those reads
 * therefore look the controller up first and then query events by its ExternalId. Deletion is a
 * soft delete that sets IsDeleted, and Save inserts a new event or updates a stored one depending
 * on whether Id is zero.
 */
using Biometric.Core.Enums;
using Biometric.Core.Exceptions;
using Biometric.Core.Interfaces.Repositories;
using Biometric.Core.Models;
using Microsoft.EntityFrameworkCore;

namespace Biometric.Infrastructure.Sqlite.Repositories;

public class ControllerEventRepository : IControllerEventRepository
{
    private readonly IDbContextFactory<ApplicationContext> _contextFactory;

    public ControllerEventRepository(IDbContextFactory<ApplicationContext> contextFactory)
    {
        _contextFactory = contextFactory;
    }

    public async Task DeleteEventsByController(int controllerExternalId)
    {
        var context = await _contextFactory.CreateDbContextAsync();
        try
        {
            // The query is tracked, so SaveChangesAsync detects and writes the IsDeleted flags set
            // in the loop. Events already flagged are skipped, and a controller with no events
            // leaves nothing to save.
            var events = context.ControllerEvents.Where(ce =>
                           ce.ControllerExternalId == controllerExternalId && !ce.IsDeleted);
            foreach (var controllerEvent in events)
            {
                controllerEvent.IsDeleted = true;
            }
            await context.SaveChangesAsync();
        }
        finally
        {
            context.Dispose();
        }
    }

    public async Task<IOrderedEnumerable<ControllerEvent>> GetPendingEventsForController(int controllerInternalId)
    {
        var context = await _contextFactory.CreateDbContextAsync();
         try
        {
            // A missing controller throws here, unlike GetNextEventForControllerIfExist, which
            // returns null for the same case.
            var controller = context.Controllers.AsNoTracking().FirstOrDefault(c => c.InternalId == controllerInternalId);
            if (controller == null) 
                throw new NotFoundException(nameof(Controller), controllerInternalId);
            
            // ToList runs the query before OrderBy, so sorting by EventTime happens in memory. The
            // returned sequence no longer depends on the context disposed below.
            var events = context.ControllerEvents
                .AsNoTracking()
                .Where(ce => ce.ControllerExternalId == controller.ExternalId && ce.Status == ControllerEventStatus.Pending)
                .ToList()
                .OrderBy(ce => ce.EventTime);
                return events;
        }
        finally
        {
            context.Dispose();
        }
    }

    public async Task<ControllerEvent?> GetNextEventForControllerIfExist(int controllerInternalId)
    {
        var context = await _contextFactory.CreateDbContextAsync();
        try
        {
            var controller = context.Controllers.AsNoTracking().FirstOrDefault(c => c.InternalId == controllerInternalId);
            if (controller == null)
                return null;

            // Only events still in Pending status count; the earliest EventTime wins, and null
            // means none is pending.
            var nextEvent = context.ControllerEvents
                .AsNoTracking()
                .Where(ce => ce.ControllerExternalId == controller.ExternalId && ce.Status == ControllerEventStatus.Pending)
                .ToList()
                .OrderBy(ce => ce.EventTime)
                .FirstOrDefault();
            return nextEvent;
        }
        finally
        {
            context.Dispose();
        }
    }

    public async Task Save(ControllerEvent controllerEvent)
    {
        var context = await _contextFactory.CreateDbContextAsync();
        try
        {
            // Id 0 marks an event not yet stored. If a stored event has the same SerialNumber on
            // the same controller, the insert fails with AlreadyExistsException, so each serial
            // number is unique per controller.
            if (controllerEvent.Id == 0)
            {
                var existingEvent = context
                    .ControllerEvents
                    .FirstOrDefault(ce => ce.SerialNumber == controllerEvent.SerialNumber && ce.ControllerExternalId == controllerEvent.ControllerExternalId);
                if (existingEvent is not null)
                {
                    throw new AlreadyExistsException(nameof(ControllerEvent), controllerEvent.SerialNumber);
                }
                context.ControllerEvents.Add(controllerEvent);
            }
            else
            {
                var existingEvent = context.ControllerEvents.FirstOrDefault(ce => ce.Id == controllerEvent.Id);
                if (existingEvent is null)
                {
                    throw new NotFoundException(nameof(ControllerEvent), controllerEvent.Id);
                }

                // Only these fields are copied onto the tracked row; SerialNumber and IsDeleted
                // keep their stored values.
                existingEvent.ControllerExternalId = controllerEvent.ControllerExternalId;
                existingEvent.EmployeeExternalId = controllerEvent.EmployeeExternalId;
                existingEvent.ActionType = controllerEvent.ActionType;
                existingEvent.Status = controllerEvent.Status;
                existingEvent.EventTime = controllerEvent.EventTime;
                existingEvent.ReceivedAt = controllerEvent.ReceivedAt;
                existingEvent.ProcessedAt = controllerEvent.ProcessedAt;
                existingEvent.RawData = controllerEvent.RawData;
            }
            await context.SaveChangesAsync();
        }
        finally
        {
            context.Dispose();
        }
    }
}
