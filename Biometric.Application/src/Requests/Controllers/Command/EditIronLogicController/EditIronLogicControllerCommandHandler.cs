/*
 * Edits an IronLogic controller. It validates the request, merges the new values into the
 * controller's stored JSON connection settings, sends the updated controller to the remote server
 * through IClient, and only then saves it locally and publishes a change notification and an audit
 * event. When fine tuning is off, the server address and port come from ISettingsProvider; the
 * audit event's employee id comes from IInternalAuthService. Validation failures return early with
 * a specific status code, and every exception is turned into a failed result, so callers always
 * get a ControllerEditCommandResult.
 */
using Biometric.ApiClient;
using Biometric.ApiClient.Models;
using Biometric.Application.Models;
using Biometric.Application.Notifications;
using Biometric.Application.Notifications.Events;
using Biometric.Application.Notifications.Events.Common;
using Biometric.Core.Enums;
using Biometric.Core.Interfaces;
using Biometric.Core.Interfaces.EventProcessors;
using Biometric.Core.Interfaces.Repositories;
using MediatR;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System.Net;

namespace Biometric.Application.Requests.Controllers.Command.EditIronLogicController
{
    public class EditIronLogicControllerCommandHandler : IRequestHandler<EditIronLogicControllerCommand,
        ControllerEditCommandResult>
    {
        private readonly ILogger<EditIronLogicControllerCommandHandler> _logger;
        private readonly IMediator _mediator;
        private readonly IControllerRepository _controllerRepository;
        private readonly IClient _client;
        private readonly ISettingsProvider _settingsProvider;
        private readonly IInternalAuthService _internalAuthService;

        public EditIronLogicControllerCommandHandler(
            ILogger<EditIronLogicControllerCommandHandler> logger,
            IMediator mediator,
            IControllerRepository controllerRepository,
            IClient client,
            ISettingsProvider settingsProvider, IInternalAuthService internalAuthService)
        {
            _logger = logger;
            _mediator = mediator;
            _controllerRepository = controllerRepository;
            _client = client;
            _settingsProvider = settingsProvider;
            _internalAuthService = internalAuthService;
        }

        /// <summary>
        /// The first failing check decides the returned status. An HttpRequestException is reported
        /// as ServerConnectionError or ServerError, and any other exception as UnknownError.
        /// </summary>
        public async Task<ControllerEditCommandResult> Handle(EditIronLogicControllerCommand request,
            CancellationToken cancellationToken)
        {
            try
            {
                // The anonymous object leaves out Password, so the secret is not written to the
                // log.
                _logger.LogInformation(
                    $"Recived edit IronLogic command, command: {JsonConvert.SerializeObject(new
                    {
                        request.ControllerInternalId,
                        request.Title,
                        request.Address,
                        request.Login,
                        request.Timeout,
                        request.Period,
                        request.IsFineTuningEnabled,
                        request.ServerAddress,
                        request.ServerPort
                    })}");

                // A controller of another model throws ArgumentException, which the general catch
                // reports as UnknownError with the message "Wrong controller type!".
                var controller = _controllerRepository.GetControllerByInternalId(request.ControllerInternalId);
                if (controller.ControllerModel != ControllerModelEnum.IronLogic)
                    throw new ArgumentException("Wrong controller type!");

                _logger.LogInformation("Trying to create Ironlogic controller...");

                if (string.IsNullOrWhiteSpace(request.Title))
                    return new ControllerEditCommandResult
                    {
                        IsSuccessful = false,
                        Message = "Title must not be empty",
                        Status = ControllerEditActionStatusCode.WrongTitle
                    };

                if (string.IsNullOrWhiteSpace(request.Address))
                    return new ControllerEditCommandResult
                    {
                        IsSuccessful = false,
                        Message = $"Address must not be empty",
                        Status = ControllerEditActionStatusCode.WrongAddress
                    };


                // Host names fail here and only literal IPv4 or IPv6 addresses pass.
                // IPAddress.TryParse also accepts short forms, for example "1" parses as 0.0.0.1.
                var isIpAddressCorrect = IPAddress.TryParse(request.Address, out var ipAddress);
                if (!isIpAddressCorrect)
                    return new ControllerEditCommandResult
                    {
                        IsSuccessful = false,
                        Message = $"Address must contain a valid ip address",
                        Status = ControllerEditActionStatusCode.WrongAddress
                    };

                if (string.IsNullOrWhiteSpace(request.Login))
                    return new ControllerEditCommandResult
                    {
                        IsSuccessful = false,
                        Message = $"Login must be not empty",
                        Status = ControllerEditActionStatusCode.WrongLogin
                    };

                // Unlike Title, Address and Login, the password is checked only for null or empty.
                // A password of spaces, such as "   ", passes.
                if (string.IsNullOrEmpty(request.Password))
                    return new ControllerEditCommandResult
                    {
                        IsSuccessful = false,
                        Message = $"Password must be not empty",
                        Status = ControllerEditActionStatusCode.WrongPassword
                    };
                
                // Both variables are left unassigned here, and each branch below assigns them
                // before they are used.
                int serverPort;
                IPAddress serverIpAddress;
                // With fine tuning on, the caller's own server address and port are validated and
                // used. Otherwise the controller listener address and port from settings are used.
                if (request.IsFineTuningEnabled)
                {
                    if (string.IsNullOrWhiteSpace(request.ServerAddress))
                        return new ControllerEditCommandResult
                        {
                            IsSuccessful = false,
                            Message = $"Server address must not be empty",
                            Status = ControllerEditActionStatusCode.WrongAddress
                        };

                    var isServerIpAddressCorrect =
                        IPAddress.TryParse(request.ServerAddress, out serverIpAddress);
                    if (!isServerIpAddressCorrect)
                        return new ControllerEditCommandResult
                        {
                            IsSuccessful = false,
                            Message = $"Server address must contain a valid ip address",
                            Status = ControllerEditActionStatusCode.WrongAddress
                        };

                    // Only ports 1 to 65534 pass. For example, 0, 65535 and a missing port all
                    // return IncorrectServerPort.
                    if (request.ServerPort is null or <= 0 or >= 65535)
                    {
                        return new ControllerEditCommandResult
                        {
                            IsSuccessful = false,
                            Message = "Incorrect Server port",
                            Status = ControllerEditActionStatusCode.IncorrectServerPort
                        };
                    }

                    serverPort = request.ServerPort.Value;
                }
                else
                {
                    // The parse result is ignored. If the configured listener IP does not parse,
                    // serverIpAddress stays null, the ToString calls below throw, and the outer
                    // catch reports UnknownError.
                    IPAddress.TryParse(_settingsProvider.ControllerListenerIp, out serverIpAddress);
                    serverPort = _settingsProvider.ControllerListenerPort;
                }

                // A missing period becomes 10, and no range check is applied to it.
                var period = request.Period ?? 10;
                int timeout;
                // The timeout is clamped: null or below 5 gives 10, above 200 gives 200, and
                // anything else is kept. For example, 3 becomes 10, 250 becomes 200, and 5 stays
                // 5.
                if (request.Timeout is null or < 5)
                {
                    timeout = 10;
                }
                else if (request.Timeout > 200)
                {
                    timeout = 200;
                }
                else
                {
                    timeout = request.Timeout.Value;
                }

                // The controller's current settings JSON is read so that only the fields set below
                // change. A JSON null throws ArgumentNullException, which ends as UnknownError.
                var oldConnectionProperties =
                    JsonConvert.DeserializeObject<IronLogicControllerConnectionProperties>(controller.Settings);
                if (oldConnectionProperties == null)
                {
                    throw new ArgumentNullException("oldConnectionProperties");
                }

                // Every old value must be recorded before the assignments that follow overwrite
                // the deserialized object. After that, the old values are gone.
                var changeLogger = new ChangeLogger();
                changeLogger.Log(nameof(oldConnectionProperties.Timeout), oldConnectionProperties.Timeout, timeout);
                changeLogger.Log(nameof(oldConnectionProperties.Period), oldConnectionProperties.Period, period);
                changeLogger.Log(nameof(oldConnectionProperties.Ip), oldConnectionProperties.Ip, ipAddress.ToString());
                changeLogger.Log(nameof(oldConnectionProperties.Login), oldConnectionProperties.Login,
                    request.Login);
                // The password is compared ordinally, and only masked text reaches the change log.
                // Whether it changed shows only as a "(changed)" suffix.
                var isPasswordChanged = !string.Equals(oldConnectionProperties.Password, request.Password,
                    StringComparison.Ordinal);
                changeLogger.Log(nameof(oldConnectionProperties.Password), "******",
                    isPasswordChanged ? "****** (changed)" : "******");
                // The stored IsCustomAddressEnabled flag takes its value from the request's
                // IsFineTuningEnabled.
                changeLogger.Log(nameof(oldConnectionProperties.IsCustomAddressEnabled), oldConnectionProperties.IsCustomAddressEnabled,
                    request.IsFineTuningEnabled);
                changeLogger.Log(nameof(oldConnectionProperties.ServerAddress), oldConnectionProperties.ServerAddress,
                    serverIpAddress.ToString());
                changeLogger.Log(nameof(oldConnectionProperties.ServerPort), oldConnectionProperties.ServerPort,
                    serverPort);
                changeLogger.Log(nameof(controller.Title), controller.Title, request.Title);

                // The clamped timeout, the defaulted period and the resolved server endpoint are
                // written, not the raw request values.
                oldConnectionProperties.Timeout = timeout;
                oldConnectionProperties.Period = period;
                oldConnectionProperties.Ip = ipAddress.ToString();
                oldConnectionProperties.Login = request.Login;
                oldConnectionProperties.Password = request.Password;
                oldConnectionProperties.IsCustomAddressEnabled = request.IsFineTuningEnabled;
                oldConnectionProperties.ServerAddress = serverIpAddress.ToString();
                oldConnectionProperties.ServerPort = serverPort;

                // The entity is changed in memory here, before the remote call. If the patch
                // fails, Save is never reached and the new values are not persisted.
                controller.Settings = JsonConvert.SerializeObject(oldConnectionProperties);
                controller.Title = request.Title;

                _logger.LogInformation(
                    $"Controller constructed: {JsonConvert.SerializeObject(new
                        {
                            controller.ExternalId,
                            controller.Title,
                            controller.ControllerModel,
                            controller.WorkingMode,
                            controller.IsDeleted
                        },
                        new JsonSerializerSettings{ReferenceLoopHandling = ReferenceLoopHandling.Ignore})}");

                // The remote model is built from the already updated entity and identified by its
                // ExternalId, not the internal id used for lookup.
                var newRemoteController =
                    new ControllerModel
                    {
                        Id = controller.ExternalId,
                        ConnectionProperties = controller.Settings,
                        WorkingMode = controller.WorkingMode,
                        Model = controller.ControllerModel,
                        Title = controller.Title,
                        IsDeleted = controller.IsDeleted
                    };
                // An HttpRequestException from this call skips the local save and the
                // notifications and lands in the first catch.
                var patchedController = await _client.PatchControllerAsync(newRemoteController);
                
                // The local save happens only after the remote patch has returned.
                _controllerRepository.Save(controller);
                _logger.LogInformation($"Controller {controller} was successfully added to db!");

                var notification = new ControllerChangedNotification
                {
                    EventType = ModelChangedEventType.Created,
                    Controller = controller
                };
                await _mediator.Publish(notification);

                // When no employee has authorized, the audit event carries employee id 0.
                var authorizedEmployeeId = _internalAuthService.LastAuthorizedEmployee?.ExternalId ?? 0;
                // The change log collected above travels with this event.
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

                // A missing status code is reported as ServerConnectionError, and a present one,
                // such as 400 or 500, as ServerError.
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
                // Catches every exception other than HttpRequestException, including the
                // wrong-model and null-settings exceptions thrown above. The exception message
                // becomes the result message.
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
