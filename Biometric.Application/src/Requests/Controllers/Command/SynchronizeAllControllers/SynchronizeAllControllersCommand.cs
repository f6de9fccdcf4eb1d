/*
 * Parameterless mediator command whose handler synchronizes the active controllers.
 */
using MediatR;

namespace Biometric.Application.Requests.Controllers.Command.SynchronizeAllControllers
{
    public class SynchronizeAllControllersCommand : IRequest
    {
        
    }
}
