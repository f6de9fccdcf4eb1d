/*
 * A single asynchronous entry for adding a ControllerEvent to a queue.
 */
using Biometric.Core.Models;

namespace Biometric.Core.Interfaces
{
    public interface IControllerEventQueue
    {
        Task EnqueueEvent(ControllerEvent controllerEvent);
    }
}
