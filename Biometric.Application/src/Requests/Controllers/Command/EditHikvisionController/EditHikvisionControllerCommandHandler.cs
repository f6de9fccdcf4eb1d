/*
 * Edits a stored Hikvision terminal in one pass inside the ControllerCommands.Guard wrapper. The
 * stored record is loaded and its model checked, then the request is validated and the server
 * address and port are settled. The buttons, timeout and serial number are resolved next, with the
 * serial number read live from the terminal using the new credentials. A fresh settings object is
 * built and the changes against the old settings are recorded. Finally the server is patched, the
 * record is saved, and a change notification and an edit event are published in that order. Each
 * invalid input returns a status code rather than throwing.
 */
using System.Net;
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
using Biometric.Core.Models;
using Biometric.DeviceClient;
using Biometric.DeviceClient.Exceptions;
using MediatR;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using static Biometric.Application.Requests.Controllers.Command.ControllerCommands;

namespace Biometric.Application.Requests.Controllers.Command.EditHikvisionController
{
    /// <summary>
    /// Handles an edit of a Hikvision terminal: checks the input as the creation does, reads the serial
    /// number from the terminal again, patches the server, then saves locally, notifies and records the
    /// changes.
    /// </summary>
    public class EditHikvisionControllerCommandHandler : IRequestHandler<EditHikvisionControllerCommand, ControllerEditCommandResult>
    {
        private readonly ILogger<EditHikvisionControllerCommandHandler> _logger;
        private readonly IMediator _mediator;
        private readonly IControllerRepository _controllerRepository;
        private readonly IControllerGroupRepository _controllerGroupRepository;
        private readonly IClient _client;
        private readonly ISettingsProvider _settingsProvider;
        private readonly IInternalAuthService _internalAuthService;

        public EditHikvisionControllerCommandHandler(ILogger<EditHikvisionControllerCommandHandler> logger, IMediator mediator,
            IControllerRepository controllerRepository, IControllerGroupRepository controllerGroupRepository, IClient client,
            ISettingsProvider settingsProvider, IInternalAuthService internalAuthService)
        {
            _logger = logger;
            _mediator = mediator;
            _controllerRepository = controllerRepository;
            _controllerGroupRepository = controllerGroupRepository;
            _client = client;
            _settingsProvider = settingsProvider;
            _internalAuthService = internalAuthService;
        }

        public Task<ControllerEditCommandResult> Handle(EditHikvisionControllerCommand request, CancellationToken cancellationToken)
        {
            return ControllerCommands.Guard(_logger, async () =>
            {
                _logger.LogInformation($"Recived edit Hikvision command, controller {request.ControllerInternalId}: {request.Title} at {request.Address}:{request.WebPort}");
                // The stored record is needed before validation, so a wrong model throws an
                // ArgumentException even when the rest of the request is valid.
                var controller = _controllerRepository.GetControllerByInternalId(request.ControllerInternalId);
                if (controller.ControllerModel != ControllerModelEnum.HikVision)
                    throw new ArgumentException("Wrong controller type!");

                if (string.IsNullOrWhiteSpace(request.Title))
                    return Result(ControllerEditActionStatusCode.WrongTitle, "Title must not be empty");
                if (!IPAddress.TryParse(request.Address, out var ipAddress))
                    return Result(ControllerEditActionStatusCode.WrongAddress, "Address must contain a valid ip address");
                // Accepted ports run from 1 to 65534; the same bounds apply to ApiPort and to the
                // server port below.
                if (request.WebPort <= 0 || request.WebPort >= 65535)
                    return Result(ControllerEditActionStatusCode.WrongWebPort, "Incorrect WebPort");
                if (request.ApiPort <= 0 || request.ApiPort >= 65535)
                    return Result(ControllerEditActionStatusCode.WrongApiPort, "Incorrect ApiPort");
                if (string.IsNullOrWhiteSpace(request.Login))
                    return Result(ControllerEditActionStatusCode.WrongLogin, "Login must be not empty");
                if (string.IsNullOrEmpty(request.Password))
                    return Result(ControllerEditActionStatusCode.WrongPassword, "Password must be not empty");

                // With fine tuning off, the request's server fields are ignored and the listener
                // address and port from settings are used instead; either way both must still
                // parse.
                var serverAddress = request.IsFineTuningEnabled ? request.ServerAddress : _settingsProvider.ControllerListenerIp;
                var serverPort = request.IsFineTuningEnabled ? request.ServerPort : _settingsProvider.ControllerListenerPort;
                if (!IPAddress.TryParse(serverAddress, out var serverIp))
                    return Result(ControllerEditActionStatusCode.WrongAddress, "Server address must contain a valid ip address");
                // The pattern also catches a null port, so serverPort.Value below is always set
                // when the settings object is built.
                if (serverPort is null or <= 0 or >= 65535)
                    return Result(ControllerEditActionStatusCode.WrongWebPort, "Incorrect Server port");

                // The old settings are read here because the button fallback and the change log
                // both compare against them.
                var old = JsonConvert.DeserializeObject<HikvisionControllerConnectionProperties>(controller.Settings)
                    ?? throw new ArgumentException("Controller settings are empty");
                // Labels are given by position from 1, as at the creation.
                var buttons = request.IsCustomButtonsEnabled
                    ? request.Buttons?.Select((b, i) => new ButtonConfig { Name = b.ButtonName, ActionType = b.Action, Label = (ButtonLabelType)(i + 1) }).ToList()
                    : old.Buttons;
                // Custom buttons with a null list end up here too, as NoButtonsGiven.
                if (buttons is null || buttons.Count < 1)
                    return Result(ControllerEditActionStatusCode.NoButtonsGiven, "At least one buttons must be configured");

                // A missing timeout or one under 5 becomes 10, and anything larger is capped at
                // 200: 3 gives 10, 50 stays 50, 500 gives 200.
                var timeout = request.Timeout is null or < 5 ? 10 : Math.Min(request.Timeout.Value, 200);
                string serialNumber;
                try
                {
                    // The terminal is reached on its web port with the new login and password, so
                    // wrong credentials are caught before anything is saved.
                    serialNumber = await new HikvisionClient(ipAddress.ToString(), request.WebPort, request.Login, request.Password, timeout).GetSerialNumber();
                }
                catch (InvalidCredentialsException e)
                {
                    _logger.LogError(e, "Error occured while trying to get controller serial number:");
                    // A locked account is reported as ServerError rather than
                    // InvalidLoginOrPassword.
                    return Result(e.IsLocked ? ControllerEditActionStatusCode.ServerError : ControllerEditActionStatusCode.InvalidLoginOrPassword, e.Message);
                }
                catch (Exception e) when (e is not HttpRequestException)
                {
                    _logger.LogError(e, "Error occured while trying to get controller serial number:");
                    return Result(ControllerEditActionStatusCode.ControllerConnectionError, e.Message);
                }

                // Every field comes from the request or from the values resolved above, so
                // settings that are not listed are not carried over from the old record.
                var properties = new HikvisionControllerConnectionProperties
                {
                    Ip = ipAddress.ToString(),
                    WebPort = request.WebPort,
                    ApiPort = request.ApiPort,
                    Login = request.Login,
                    Password = request.Password,
                    IsCustomAddressEnabled = request.IsFineTuningEnabled,
                    ServerAddress = serverIp.ToString(),
                    ServerPort = serverPort.Value,
                    SerialNumber = serialNumber,
                    Buttons = buttons,
                    Timeout = timeout,
                    StorageMode = request.StorageMode,
                    EventStoragePeriod = request.EventStoragePeriod is > 0 and <= 86400 ? request.EventStoragePeriod : 43200,
                    InependentSwipeInterval = request.InependentSwipeInterval is > 0 and <= 65535 ? request.InependentSwipeInterval : 10,
                    RecognitionInterval = request.RecognitionInterval is > 0 and <= 10 ? request.RecognitionInterval : 10,
                    IsSendAddressEnabled = request.IsSendAddressEnabled
                };

                // The change log must be filled before the record is overwritten below, because it
                // reads the old title and working mode from the controller itself.
                var changeLogger = new ChangeLogger();
                changeLogger.Log(nameof(controller.Title), controller.Title, request.Title);
                changeLogger.Log(nameof(controller.WorkingMode), controller.WorkingMode, request.WorkingMode);
                changeLogger.Log(nameof(properties.Ip), old.Ip, properties.Ip);
                changeLogger.Log(nameof(properties.WebPort), old.WebPort, properties.WebPort);
                changeLogger.Log(nameof(properties.Login), old.Login, properties.Login);
                changeLogger.Log(nameof(properties.SerialNumber), old.SerialNumber, properties.SerialNumber);

                controller.Title = request.Title;
                controller.WorkingMode = request.WorkingMode;
                controller.Settings = JsonConvert.SerializeObject(properties);
                // A request without a group id clears the group rather than keeping the old one.
                controller.ControllerGroup = request.ControllerGroupId is { } groupId ? _controllerGroupRepository.GetGroupById(groupId) : null;
                // The server is patched first, so a failed patch leaves the local record as it was.
                await _client.PatchControllerAsync(new ControllerModel
                {
                    Id = controller.ExternalId,
                    ConnectionProperties = controller.Settings,
                    WorkingMode = controller.WorkingMode,
                    Model = controller.ControllerModel,
                    Title = controller.Title,
                    IsDeleted = controller.IsDeleted
                });
                _controllerRepository.Save(controller);
                _logger.LogInformation($"Controller {controller} was successfully updated in db!");

                // The change notification is published before the edit event; the event credits
                // employee 0 when no one is signed in.
                await _mediator.Publish(new ControllerChangedNotification { EventType = ModelChangedEventType.Changed, Controller = controller });
                await _mediator.Publish(new ControllerEditEvent(_internalAuthService.LastAuthorizedEmployee?.ExternalId ?? 0, controller.ExternalId, changeLogger));
                return Result(ControllerEditActionStatusCode.Succsess, "Controller updated", true);
            });
        }
    }
}
