/*
 * Mediator command asking to synchronize the controller with this internal id.
 */
using MediatR;

namespace Biometric.Application.Requests.Controllers.Command.SynchronizeController
{
    public class SynchronizeControllerCommand : IRequest
    {
        public int ControllerInternalId { get; set; }
    }
}
