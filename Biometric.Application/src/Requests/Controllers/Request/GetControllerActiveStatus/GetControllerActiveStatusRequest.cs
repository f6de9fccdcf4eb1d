using MediatR;

namespace Biometric.Application.Requests.Controllers.Request.GetControllerActiveStatus
{
    /// <summary>
    /// Whether the controller with this internal id is started.
    /// </summary>
    public class GetControllerActiveStatusRequest : IRequest<bool>
    {
        public int ControllerInternalId { get; set; }
    }
}
