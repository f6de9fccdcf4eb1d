/*
 * Starts a stored controller on request by looking it up by internal id and asking the controller
 * service to start it. Only when the start reports success does it begin synchronization, publish
 * a ControllerChangedNotification, and then wait for synchronization. Any exception along the way
 * is logged and swallowed, so it does not reach the mediator caller.
 */
using Biometric.Application.Interfaces;
using Biometric.Application.Notifications;
using Biometric.Core.Enums;
using Biometric.Core.Interfaces.Repositories;
using Biometric.Core.Models;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Biometric.Application.Requests.Controllers.Command.StartController
{
    public class StartControllerCommandHandler : IRequestHandler<StartControllerCommand>
    {
        private readonly ILogger<StartControllerCommandHandler> _logger;
        private readonly IMediator _mediator;
        private readonly IControllerRepository _controllerRepository;
        private readonly IControllerService _controllerService;
        

        public StartControllerCommandHandler(
            ILogger<StartControllerCommandHandler> logger,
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
        public async Task Handle(StartControllerCommand request, CancellationToken cancellationToken)
        {
            try
            {
                _logger.LogTrace($"Recived command to start controller with internal id: {request.ControllerInternalId}");


                Controller controller = _controllerRepository.GetControllerByInternalId(request.ControllerInternalId);
                // A false result ends the handler silently, with no sync, no notification and no
                // log entry.
                bool result = await _controllerService.StartControllerAsync(controller);

                if (result)
                {
                    _logger.LogTrace($"Controller started, trying to synchronize...");
                    // Sync is started but not awaited here, so it runs while the change
                    // notification is published.
                    Task syncTask = _controllerService.SynchronizeControllerAsync(controller);


                    // This is logged before sync finishes, so it marks start and dispatch, not
                    // sync completion.
                    _logger.LogTrace($"Start controller command completed");


                    var notification = new ControllerChangedNotification()
                    {
                        EventType = ModelChangedEventType.Changed,
                        Controller = controller
                    };
                    await _mediator.Publish(notification);
                    // Awaiting inside the try sends a sync failure to the catch below, where it is
                    // logged.
                    await syncTask;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, $"Error occured while trying to execute start controller command:");
            }
        }
    }
}
