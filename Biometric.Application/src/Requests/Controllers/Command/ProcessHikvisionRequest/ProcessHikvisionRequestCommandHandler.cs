/*
 * Handles a Hikvision request command by passing its raw request body string to the Hikvision
 * controller service for event processing. No result is returned. The handler waits for processing
 * to finish, and any exception from the service propagates to the mediator caller.
 */
using Biometric.Core.Interfaces.ControllerServices;
using Biometric.WebAPI.Requests.ProcessHikvisionRequest;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Biometric.Application.Requests.Controllers.Command.ProcessHikvisionRequest
{
    public class ProcessHikvisionRequestCommandHandler : IRequestHandler<ProcessHikvisionRequestCommand>
    {
        private readonly IHikvisionControllerService _hikvisionControllerService;
        

        public ProcessHikvisionRequestCommandHandler(IHikvisionControllerService hikvisionControllerService)
        {
            _hikvisionControllerService = hikvisionControllerService;
        }


        //----------PUBLIC METHODS----------
        public async Task Handle(ProcessHikvisionRequestCommand command, CancellationToken cancellationToken)
        {
            string request = command.RequestBody;

            await _hikvisionControllerService.ProcessEvent(request);
        }
    }
}
