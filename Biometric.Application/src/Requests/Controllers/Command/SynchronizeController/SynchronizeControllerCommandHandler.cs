/*
 * Synchronizes one stored controller on request by looking it up by internal id and awaiting the
 * controller service's synchronization of it. Unlike start and stop, no change notification is
 * published afterward. Lookup and sync failures are both logged and swallowed, so they do not
 * reach the mediator caller.
 */
using Biometric.Application.Interfaces;
using Biometric.Core.Interfaces.Repositories;
using Biometric.Core.Models;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Biometric.Application.Requests.Controllers.Command.SynchronizeController
{
    public class SynchronizeControllerCommandHandler : IRequestHandler<SynchronizeControllerCommand>
    {
        private readonly ILogger<DeleteController.DeleteControllerCommandHandler> _logger;
        private readonly IControllerRepository _controllerRepository;
        private readonly IControllerService _controllerService;
        

        public SynchronizeControllerCommandHandler(
            ILogger<DeleteController.DeleteControllerCommandHandler> logger,
            IControllerRepository controllerRepository,
            IControllerService controllerService
            )
        {
            _logger = logger;
            _controllerRepository = controllerRepository;
            _controllerService = controllerService;
        }


        //----------PUBLIC METHODS----------
        public async Task Handle(SynchronizeControllerCommand request, CancellationToken cancellationToken)
        {
            try
            {
                _logger.LogTrace($"Recived command to sync controller with internal id: {request.ControllerInternalId}");

                // Whatever the repository returns for this id is handed to the service as is, with
                // no check made here.
                Controller controller = _controllerRepository.GetControllerByInternalId(request.ControllerInternalId);
                // Awaited within the try, so both a failed lookup and a failed sync reach the
                // catch below.
                await _controllerService.SynchronizeControllerAsync(controller);

                // Logged only after sync completes without throwing.
                _logger.LogTrace($"Sync controller command completed");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Error occured while trying to execute sync controller command:");
            }
        }
    }
}
