/*
 * Handles the sync-all command by delegating to the controller service's synchronization of active
 * controllers, with trace logs before and after the call. The service decides which controllers
 * count as active. Any exception is logged as an error and swallowed, so the caller's await
 * completes normally and cannot tell success from failure.
 */
using Biometric.Application.Interfaces;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Biometric.Application.Requests.Controllers.Command.SynchronizeAllControllers
{
    public class SynchronizeAllControllersCommandHandler : IRequestHandler<SynchronizeAllControllersCommand>
    {
        private readonly ILogger<SynchronizeAllControllersCommandHandler> _logger;
        private readonly IControllerService _controllerService;
        

        public SynchronizeAllControllersCommandHandler(
            ILogger<SynchronizeAllControllersCommandHandler> logger,
            IControllerService controllerService
            )
        {
            _logger = logger;
            _controllerService = controllerService;
        }


        //----------PUBLIC METHODS----------
        public async Task Handle(SynchronizeAllControllersCommand request, CancellationToken cancellationToken)
        {
            try
            {
                _logger.LogTrace($"Recived command to sync all controllers");

                await _controllerService.SynchronizeActiveControllersAsync();

                // Reached only when synchronization finishes without throwing.
                _logger.LogTrace($"Sync all controllers command completed");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Error occured while trying to execute sync all controllers command:");
            }
        }
    }
}
