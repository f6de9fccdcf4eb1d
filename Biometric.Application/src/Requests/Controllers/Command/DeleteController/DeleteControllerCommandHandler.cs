/*
 * Handles a request to delete one controller. It looks the controller up by internal id, refuses
 * if another operation is in progress, stops it, then asks the server to delete it. The local row
 * and its events are removed only after the server delete succeeds. For IronLogic controllers that
 * have a group, the group is then deleted on the server and marked deleted locally. The handler
 * ends by publishing a Deleted ControllerChangedNotification. No exception reaches the caller:
 * network errors and timeouts send a no-network notification, and any other failure sends a
 * general removal error.
 */
using Biometric.ApiClient;
using Biometric.Application.Interfaces;
using Biometric.Core.Enums;
using Biometric.Core.Interfaces;
using Biometric.Core.Interfaces.Repositories;
using Biometric.Core.Models;
using MediatR;
using Microsoft.Extensions.Logging;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Biometric.Application.Notifications;

namespace Biometric.Application.Requests.Controllers.Command.DeleteController
{

    public class DeleteControllerCommandHandler : IRequestHandler<DeleteControllerCommand>
    {
        private readonly ILogger<DeleteControllerCommandHandler> _logger;
        private readonly IMediator _mediator;
        private readonly IControllerRepository _controllerRepository;
        private readonly IControllerGroupRepository _controllerGroupRepository;
        private readonly IControllerEventRepository _controllerEventRepository;
        private readonly IControllerService _controllerService;
        private readonly INotificationService _notificationService;
        private readonly IClient _client;

        public DeleteControllerCommandHandler(
            ILogger<DeleteControllerCommandHandler> logger,
            IMediator mediator,
            IControllerRepository controllerRepository,
            IControllerGroupRepository controllerGroupRepository,
            IControllerEventRepository controllerEventRepository,
            IControllerService controllerService,
            INotificationService notificationService,
            IClient client)
        {
            _logger = logger;
            _mediator = mediator;
            _controllerRepository = controllerRepository;
            _controllerGroupRepository = controllerGroupRepository;
            _controllerEventRepository = controllerEventRepository;
            _controllerService = controllerService;
            _notificationService = notificationService;
            _client = client;
        }

        public async Task Handle(DeleteControllerCommand request, CancellationToken cancellationToken)
        {
            try
            {
                _logger.LogTrace("Recived command to delete controller with internal id: {internal_id}", request.ControllerInternalId);
                
                // The same instance supplies the external id for the server and event calls and
                // the internal id for the local delete, so it is read once before any remote call.
                Controller controller = _controllerRepository.GetControllerByInternalId(request.ControllerInternalId);

                // The busy check comes before stopping, so a controller with an operation running
                // is neither stopped nor deleted; this early return sends no notification.
                if (await _controllerService.IsControllerInAction(controller))
                {
                    _logger.LogWarning("The task is not completed because another operation is already in progress");
                    return;
                }
                // Stopping happens before the server delete, so the controller stays stopped even
                // if the server then returns false.
                await _controllerService.StopControllerAsync(controller, false);
                bool result = await _client.DeleteController(controller.ExternalId);
                // The local row is removed only when the server call returns true; on false it
                // stays locally and events, group and notification are left untouched.
                if (result)
                {
                    _logger.LogInformation("Controller {controller} was deleted or not found on server", controller);
                    _controllerRepository.DeleteControllerByInternalId(controller.InternalId);
                    _logger.LogInformation("Controller {controller} was deleted locally", controller);
                }
                else
                {
                    _logger.LogWarning("Failed to delete controller {controller} on server", controller);
                    // A plain false from the server reports the general removal error, while
                    // thrown network failures reach the no-network notification below.
                    _notificationService.SendNotification(NotificationEventType.ControllerRemovalError);
                    return;
                }

                // Events are keyed by the external id, not the internal one, and are cleared
                // once the server delete succeeded.
                await _controllerEventRepository.DeleteEventsByController(controller.ExternalId);

                // Only IronLogic controllers with a group reach this step; for other models any
                // group is left as it is.
                if (controller.ControllerModel == ControllerModelEnum.IronLogic && controller.ControllerGroup != null)
                {

                    _logger.LogInformation("Trying to delete controller group {groupId} on server", controller.ControllerGroup);

                    bool deleteControllerGroupResult = await _client.DeleteControllerGroupAsync(controller.ControllerGroup.ExternalId);

                    if (deleteControllerGroupResult)
                    {
                        _logger.LogInformation("Controller group {groupId} was deleted on server", controller.ControllerGroup);
                    } else {
                        _logger.LogInformation("Failed to delete controller group {groupId} on server", controller.ControllerGroup);
                    }
                    // This runs whatever deleteControllerGroupResult was, so the group is marked
                    // deleted and saved locally even when the server delete of the group failed.
                    controller.ControllerGroup.MarkAsDeleted();
                    _controllerGroupRepository.Save(controller.ControllerGroup);
                    _logger.LogInformation("Controller group {groupId} was deleted locally", controller.ControllerGroup);
                }
                _logger.LogTrace("Delete controller command completed");
                // Subscribers get the removal event once the local row was removed.
                var notification = new ControllerChangedNotification() { EventType=ModelChangedEventType.Deleted, Controller=controller };
                await _mediator.Publish(notification);

            }
            catch (HttpRequestException ex)
            {
                _logger.LogError(ex, "Network error occured while trying to execute delete controller command");
                _notificationService.SendNotification(NotificationEventType.ControllerRemovalErrorNoNetwork);
            }
            catch (TaskCanceledException ex)
            {
                // TaskCanceledException is handled like a network error, so an HTTP timeout and a
                // cancelled token both report no network.
                _logger.LogError(ex, "Network error occured while trying to execute delete controller command");
                _notificationService.SendNotification(NotificationEventType.ControllerRemovalErrorNoNetwork);
            }
            catch (Exception ex)
            {
                // Any other exception, from repositories, the controller service or the publish,
                // reports the general error. If it comes after the local delete, the controller
                // row stays removed.
                _logger.LogError(ex, "Error occured while trying to execute delete controller command:");
                _notificationService.SendNotification(NotificationEventType.ControllerRemovalError);
            }
        }
    }
}
