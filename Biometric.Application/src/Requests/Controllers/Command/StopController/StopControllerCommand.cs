/*
 * Internal mediator command asking to stop the controller with this internal id.
 */
using MediatR;

namespace Biometric.Application.Requests.Controllers.Command.StopController
{
    internal class StopControllerCommand : IRequest
    {
        public int ControllerInternalId { get; set; }
    }
}
