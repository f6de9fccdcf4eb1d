/*
 * Edits a ZK controller's title, working mode and recognition threshold. The handler checks the
 * controller's model and title and then the threshold range. It writes the threshold into the
 * stored JSON connection settings and sends title, working mode and settings to the remote server.
 * Only after that call returns does it update and save the local entity and publish a change
 * notification and an audit event. Unlike the IronLogic handler, the remote model takes Title and
 * WorkingMode straight from the request, and the entity stays untouched until the remote call
 * succeeds. Every exception is turned into a failed ControllerEditCommandResult.
 */
using Biometric.ApiClient;
using Biometric.Application.Models;
using Biometric.Application.Notifications;
using Biometric.Application.Notifications.Events;
using Biometric.Application.Notifications.Events.Common;
using Biometric.Core.Enums;
using Biometric.Core.Exceptions;
using Biometric.Core.Interfaces.EventProcessors;
using Biometric.Core.Interfaces.Repositories;
using MediatR;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Biometric.Application.Requests.Controllers.Command.EditZKController
{
    public class EditZKControllerCommandHandler : IRequestHandler<EditZKControllerCommand,
        ControllerEditCommandResult>
    {
        private readonly ILogger<EditZKControllerCommandHandler> _logger;
        private readonly IControllerRepository _controllerRepository;
        private readonly IClient _client;
        private readonly IMediator _mediator;
        private readonly IInternalAuthService _internalAuthService;

        public EditZKControllerCommandHandler(
            ILogger<EditZKControllerCommandHandler> logger,
            IControllerRepository controllerRepository,
            IClient client,
            IMediator mediator, IInternalAuthService internalAuthService)
        {
            _logger = logger;
            _controllerRepository = controllerRepository;
            _client = client;
            _mediator = mediator;
            _internalAuthService = internalAuthService;
        }

        public async Task<ControllerEditCommandResult> Handle(EditZKControllerCommand request,
            CancellationToken cancellationToken)
        {
            try
            {
                _logger.LogInformation(
                    $"Recived edit ZK command, command: {JsonConvert.SerializeObject(request)}");
                var controller = _controllerRepository.GetControllerByInternalId(request.ControllerInternalId);
                // A mismatched model throws ArgumentException, which the general catch reports as
                // UnknownError.
                if (controller.ControllerModel != ControllerModelEnum.ZK)
                    throw new ArgumentException("Wrong controller type!");

                if (string.IsNullOrWhiteSpace(request.Title))
                    return new ControllerEditCommandResult
                    {
                        IsSuccessful = false,
                        Message = "Title must not be empty",
                        Status = ControllerEditActionStatusCode.WrongTitle
                    };

                // The accepted range is 50 to 100 inclusive, so 49 and 101 fail. Unlike the title
                // check, this throws rather than returning, so the result comes from one of the
                // catch blocks below.
                if (request.Threshold < 50 || request.Threshold > 100)
                {
                    throw new ControllerException("Incorrect Threshold value",
                        ControllerEditActionStatusCode.IncorrectThreshold);
                }

                // The existing settings JSON is read so that only the threshold changes. A JSON
                // null throws ArgumentNullException and ends as UnknownError.
                var connectionProperties =
                    JsonConvert.DeserializeObject<ZKControllerConnectionProperties>(controller.Settings);
                if (connectionProperties == null)
                {
                    throw new ArgumentNullException("settings");
                }

                var changeLogger = new ChangeLogger();
                // Only the threshold is logged before the remote call. Title and working mode are
                // logged afterwards, while the entity still holds the old values.
                changeLogger.Log("Threshold", connectionProperties.Threshold, request.Threshold);

                connectionProperties.Threshold = request.Threshold;
                var serializedProperties = JsonConvert.SerializeObject(connectionProperties);

                // Title and WorkingMode come from the request because the entity has not been
                // updated yet.
                var newRemoteController =
                    new ApiClient.Models.ControllerModel
                    {
                        Id = controller.ExternalId,
                        Title = request.Title,
                        WorkingMode = request.WorkingMode,
                        ConnectionProperties = serializedProperties,
                        Model = controller.ControllerModel
                    };
                // If this throws, the local entity, the save and both notifications are skipped.
                var patchedController = await _client.PatchControllerAsync(newRemoteController);

                // These entries must come before the assignments below, which overwrite the old
                // title and working mode.
                changeLogger.Log("Title", controller.Title, request.Title);
                changeLogger.Log("WorkingMode", controller.WorkingMode, request.WorkingMode);

                controller.Title = request.Title;
                controller.WorkingMode = request.WorkingMode;
                controller.Settings = serializedProperties;

                // The whole entity is logged. ReferenceLoopHandling.Ignore makes Newtonsoft skip
                // cyclic references instead of throwing.
                _logger.LogInformation(
                    $"Controller constructed: {JsonConvert.SerializeObject(controller,
                        new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore })}");
                _controllerRepository.Save(controller);
                _logger.LogInformation($"Controller {controller} was successfully added to db!");

                var notification = new ControllerChangedNotification
                {
                    EventType = ModelChangedEventType.Created,
                    Controller = controller
                };
                await _mediator.Publish(notification);

                // The audit event uses employee id 0 when no employee has authorized.
                var authorizedEmployeeId = _internalAuthService.LastAuthorizedEmployee?.ExternalId ?? 0;
                await _mediator.Publish(new ControllerEditEvent(authorizedEmployeeId, controller.ExternalId, changeLogger));

                return new ControllerEditCommandResult
                {
                    IsSuccessful = true,
                    Message = "Controller updated",
                    Status = ControllerEditActionStatusCode.Succsess
                };
            }
            catch (HttpRequestException e)
            {
                _logger.LogError(e, "Failed to save controller on server");
                _logger.LogError($"Response status code: {e.StatusCode}");

                // Without a status code, such as when the connection failed, the result is
                // ServerConnectionError. With one, it is ServerError.
                return !e.StatusCode.HasValue
                    ? new ControllerEditCommandResult
                    {
                        IsSuccessful = false,
                        Message = e.Message,
                        Status = ControllerEditActionStatusCode.ServerConnectionError
                    }
                    : new ControllerEditCommandResult
                    {
                        IsSuccessful = false,
                        Message = e.Message,
                        Status = ControllerEditActionStatusCode.ServerError
                    };
            }
            catch (Exception ex)
            {
                // Handles the ArgumentException and ArgumentNullException thrown above and any
                // other exception that is not an HttpRequestException, returning its message with
                // UnknownError.
                _logger.LogError(ex, "Unknown error occured: ");
                return new ControllerEditCommandResult
                {
                    IsSuccessful = false,
                    Message = ex.Message,
                    Status = ControllerEditActionStatusCode.UnknownError
                };
            }
        }
    }
}
