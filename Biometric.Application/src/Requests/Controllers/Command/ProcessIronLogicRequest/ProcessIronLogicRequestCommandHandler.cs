/*
 * Handles an IronLogic request command by passing its raw body to the IronLogic controller service
 * and wrapping whatever object the service returns in a command result.
 */
using Biometric.Core.Interfaces.ControllerServices;
using Biometric.WebAPI.Requests.ProcessIronLogicRequest;
using MediatR;

namespace Biometric.Application.Requests.Controllers.Command.ProcessIronLogicRequest
{
    public class ProcessIronLogicRequestCommandHandler : IRequestHandler<ProcessIronLogicRequestCommand, ProcessIronLogicRequestCommandResult>
    {
        private readonly IIronLogicControllerService _controllerService;


        public ProcessIronLogicRequestCommandHandler(IIronLogicControllerService controllerService)
        {
            _controllerService = controllerService;
        }


        //----------PUBLIC METHODS----------
        public async Task<ProcessIronLogicRequestCommandResult> Handle(ProcessIronLogicRequestCommand request, CancellationToken cancellationToken)
        {

            // The result is typed as object, so the service decides its shape, and it is passed
            // back unchanged.
            object result = await _controllerService.ProcessEvent(request.RequestBody);

            return new ProcessIronLogicRequestCommandResult() { Result = result };
        }
    }
}
