/*
 * Stops a stored controller on request by looking it up by internal id and asking the controller
 * service to stop it. It then publishes a ControllerChangedNotification so subscribers see the
 * change. Unlike start, no outcome is checked here, so the notification goes out whenever the stop
 * call returns without throwing. Exceptions, including a failed lookup, are logged and swallowed.
 */
using Biometric.Application.Interfaces;
using Biometric.Application.Notifications;
using Biometric.Core.Enums;
using Biometric.Core.Interfaces.Repositories;
using Biometric.Core.Models;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Biometric.Application.Requests.Controllers.Command.StopController
{
    internal class StopControllerCommandHandler : IRequestHandler<StopControllerCommand>
    {
        private readonly ILogger<StopControllerCommandHandler> _logger;
        private readonly IMediator _mediator;
        private readonly IControllerRepository _controllerRepository;
        private readonly IControllerService _controllerService;
        

        public StopControllerCommandHandler(
            ILogger<StopControllerCommandHandler> logger,
            IMediator mediator,
            IControllerRepository controllerRepository,
            IControllerService controllerService
            )
        {
            _logger = logger;
            _mediator = mediator;
            _controllerRepository = controllerRepository;
            _controllerService = controllerService;
        }


        //----------PUBLIC METHODS----------
        public async Task Handle(StopControllerCommand request, CancellationToken cancellationToken)
        {
            try
            {
                _logger.LogTrace($"Recived command to stop controller with internal id: {request.ControllerInternalId}");


                Controller controller = _controllerRepository.GetControllerByInternalId(request.ControllerInternalId);
                // The second argument is passed as false, and the service defines its meaning.
                await _controllerService.StopControllerAsync(controller, false);

                _logger.LogTrace($"Stop controller command completed");


                var notification = new ControllerChangedNotification()
                {
                    EventType = ModelChangedEventType.Changed,
                    Controller = controller
                };
                // Published after the stop call has finished, so subscribers receive the same
                // controller object the service just stopped.
                await _mediator.Publish(notification);
            }
            catch (Exception ex)
            {
                // Swallowing the exception here means the caller's awaited send completes normally
                // even on failure.
                _logger.LogError(ex, $"Error occured while trying to execute stop controller command:");
            }
        }
    }
}
