/*
 * Stores queued controller events. Reads take a controller's internal id, the next event may be
 * null, pending events come back ordered, and deletion takes the controller's external id.
 */
using Biometric.Core.Models;

namespace Biometric.Core.Interfaces.Repositories
{
    public interface IControllerEventRepository
    {
        Task DeleteEventsByController(int controllerExternalId);

        Task<ControllerEvent?> GetNextEventForControllerIfExist(int controllerInternalId);

        Task<IOrderedEnumerable<ControllerEvent>> GetPendingEventsForController(int controllerInternalId);

        Task Save(ControllerEvent controllerEvent);
    }
}
