/*
 * MediatR request with no response that names, by internal id, the controller to delete.
 */
using MediatR;

namespace Biometric.Application.Requests.Controllers.Command.DeleteController
{
    public class DeleteControllerCommand : IRequest
    {
        public int ControllerInternalId { get; set; }

        public DeleteControllerCommand() { }
    }
}
