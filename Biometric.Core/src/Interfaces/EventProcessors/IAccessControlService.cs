/*
 * An event processor that can also build an OpenDoorEvent, a direction plus an expiry time, for a
 * controller group.
 */
using Biometric.Core.Models;

namespace Biometric.Core.Interfaces.EventProcessors;

public interface IAccessControlService : IEventProcessor
{
    OpenDoorEvent GetOpenDoorEvent(ControllerGroup controllerGroup);
}
