/*
 * Creates a Hikvision controller in steps that must run in this order: validate the command,
 * normalize its timing values, pick the listener address, build the button list, read the serial
 * number from the device, and pack everything into a JSON settings string. That string, together
 * with the title, is checked against existing controllers, then the controller is posted to the
 * server through IClient. Only after the server returns an id is the controller saved locally and
 * a ControllerChangedNotification published. Failures come back as an unsuccessful
 * ControllerEditCommandResult with a status code instead of an exception.
 */
using Biometric.ApiClient;
using Biometric.ApiClient.Models;
using Biometric.Application.Models;
using Biometric.Core.Enums;
using Biometric.Core.Interfaces;
using Biometric.Core.Interfaces.Repositories;
using Biometric.Core.Models;
using Biometric.DeviceClient;
using Biometric.DeviceClient.Exceptions;
using Biometric.UI.Interfaces;
using MediatR;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Net;
using System.Net.Http;
using Biometric.Application.Notifications;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Biometric.Application.Requests.Controllers.Command.CreateHikvisionController
{
    public class CreateHikvisionControllerCommandHandler 
        : IRequestHandler<CreateHikvisionControllerCommand, ControllerEditCommandResult>
    {
        private readonly ILogger<CreateHikvisionControllerCommandHandler> _logger;
        private readonly IMediator _mediator;
        private readonly IControllerRepository _controllerRepository;
        private readonly IControllerGroupRepository _controllerGroupRepository;
        /// <summary>
        /// Sends the new controller to the server; its reply supplies the external id.
        /// </summary>
        private readonly IClient _client;
        /// <summary>
        /// Gives the default listener IP and port used when fine-tuning is off.
        /// </summary>
        private readonly ISettingsProvider _settingsProvider;
        /// <summary>
        /// Gives the localized names of the two default buttons.
        /// </summary>
        private readonly ILocalizationProvider _localizationProvider;

        public CreateHikvisionControllerCommandHandler(
            ILogger<CreateHikvisionControllerCommandHandler> logger, 
            IMediator mediator,
            IControllerRepository controllerRepository,
            IControllerGroupRepository controllerGroupRepository,
            IClient client,
            ISettingsProvider settingsProvider,
            ILocalizationProvider localizationProvider)
        {
            _logger = logger;
            _mediator = mediator;
            _controllerRepository = controllerRepository;
            _controllerGroupRepository = controllerGroupRepository;
            _client = client;
            _settingsProvider = settingsProvider;
            _localizationProvider = localizationProvider;
        }

        public async Task<ControllerEditCommandResult> Handle(CreateHikvisionControllerCommand request, CancellationToken cancellationToken)
        {
            // The command goes through SerializeForLog, which drops its Password key so the
            // password is not written to the log.
            _logger.LogInformation("Recived create hikvision command, command: " + SerializeForLog(request));
            try
            {
                // Checks run in order and the first one that fails decides the returned status; a
                // title of only spaces counts as empty.
                if (string.IsNullOrWhiteSpace(request.Title))
                    return new ControllerEditCommandResult()
                    {
                        IsSuccessful = false,
                        Message = "Title must not be empty",
                        Status = ControllerEditActionStatusCode.WrongTitle
                    };

                if (string.IsNullOrWhiteSpace(request.Address))
                    return new ControllerEditCommandResult()
                    {
                        IsSuccessful = false,
                        Message = "Address must not be empty",
                        Status = ControllerEditActionStatusCode.WrongAddress
                    };
                // The address must parse as a literal IP address, so host names are refused.
                bool isIpCorrect = IPAddress.TryParse(request.Address, out IPAddress controllerIp);
                if (!isIpCorrect)
                    return new ControllerEditCommandResult()
                    {
                        IsSuccessful = false,
                        Message = "Address must contain a valid ip address",
                        Status = ControllerEditActionStatusCode.WrongAddress
                    };

                // Ports from 1 to 65534 pass; 0, negatives and 65535 itself are refused.
                if (request.WebPort <= 0 || request.WebPort >= 65535)
                    return new ControllerEditCommandResult()
                    {
                        IsSuccessful = false,
                        Message = "Incorrect WebPort",
                        Status = ControllerEditActionStatusCode.WrongWebPort
                    };

                if (request.ApiPort <= 0 || request.ApiPort >= 65535)
                    return new ControllerEditCommandResult()
                    {
                        IsSuccessful = false,
                        Message = "Incorrect ApiPort",
                        Status = ControllerEditActionStatusCode.WrongApiPort
                    };

                // Login is checked for whitespace, but Password only for null or empty, so a
                // password made of spaces is accepted.
                if (string.IsNullOrWhiteSpace(request.Login))
                    return new ControllerEditCommandResult()
                    {
                        IsSuccessful = false,
                        Message = "Login must be not empty",
                        Status = ControllerEditActionStatusCode.WrongLogin
                    };

                if (string.IsNullOrEmpty(request.Password))
                    return new ControllerEditCommandResult()
                    {
                        IsSuccessful = false,
                        Message = "Password must be not empty",
                        Status = ControllerEditActionStatusCode.WrongPassword
                    };

                // Timeout is clamped: missing or below 5 becomes 10, above 200 becomes 200, and
                // anything else is kept. For example, 3 gives 10, 250 gives 200, and 30 stays 30.
                int connectTimeout;
                if (!request.Timeout.HasValue || request.Timeout.Value < 5)
                    connectTimeout = 10;
                else if(request.Timeout.Value > 200) 
                    connectTimeout = 200;
                else
                    connectTimeout = request.Timeout.Value;

                IPAddress serverIp;
                int serverPort;
                // With fine-tuning on, the server address and port must come from the command and
                // are validated like the controller's own values.
                if (request.IsFineTuningEnabled)
                {
                    if (string.IsNullOrWhiteSpace(request.ServerAddress))
                        return new ControllerEditCommandResult()
                        {
                            IsSuccessful = false,
                            Message = "Server address must not be empty",
                            Status = ControllerEditActionStatusCode.WrongAddress
                        };

                    isIpCorrect = IPAddress.TryParse(request.ServerAddress, out serverIp);
                    if (!isIpCorrect)
                        return new ControllerEditCommandResult()
                        {
                            IsSuccessful = false,
                            Message = "Server address must contain a valid ip address",
                            Status = ControllerEditActionStatusCode.WrongAddress
                        };

                    // HasValue is checked first, so a null port is refused with its own message
                    // before the range test.
                    if (!request.ServerPort.HasValue || request.ServerPort <= 0 || request.ServerPort >= 65535)
                        return new ControllerEditCommandResult()
                        {
                            IsSuccessful = false,
                            Message = "Incorrect Server port",
                            Status = ControllerEditActionStatusCode.WrongWebPort
                        };

                    serverPort = request.ServerPort.Value;
                }
                else
                {
                    // Without fine-tuning, the listener address and port are read from application
                    // settings.
                    IPAddress.TryParse(_settingsProvider.ControllerListenerIp, out serverIp);
                    serverPort = _settingsProvider.ControllerListenerPort;
                }

                // Custom buttons take labels numbered from 1 in the given order, cast to
                // ButtonLabelType. For example, three buttons get labels 1, 2 and 3.
                List<ButtonConfig> buttons = new List<ButtonConfig>();
                if (request.IsCustomButtonsEnabled)
                {
                    // An empty button list is refused while custom buttons are enabled.
                    if (request.Buttons.Count() < 1)
                        return new ControllerEditCommandResult()
                        {
                            IsSuccessful = false,
                            Message = "At least one buttons must be configured",
                            Status = ControllerEditActionStatusCode.NoButtonsGiven
                        };

                    var buttonLabel = 1;
                    foreach (var button in request.Buttons)
                    {
                        buttons.Add(new ButtonConfig()
                        {
                            Name = button.Item1,
                            ActionType = button.Item2,
                            Label = (ButtonLabelType)buttonLabel
                        });
                        buttonLabel++;
                    }
                }
                else
                {
                    // The default layout is two buttons with localized names, one opening and one
                    // closing an attendance.
                    buttons.Add(new ButtonConfig()
                    {
                        Name = _localizationProvider.GetResourceByName("OpenAttendanceButtonLabel"),
                        ActionType = ControllerEventActionType.OpenAttendance,
                        Label = ButtonLabelType.CheckIn
                    });
                    buttons.Add(new ButtonConfig()
                    {
                        Name = _localizationProvider.GetResourceByName("CloseAttendanceButtonLabel"),
                        ActionType = ControllerEventActionType.CloseAttendance,
                        Label = ButtonLabelType.CheckOut
                    });
                }

                // The device is contacted before anything is stored, so a controller that cannot
                // be reached or logged into is never posted or saved.
                string serialNumber;
                try
                {
                    _logger.LogInformation($"Trying to get serial number from {controllerIp}:{request.WebPort}, login: {request.Login}, timeout: {connectTimeout}");
                    // Uses the web port, credentials and clamped timeout given in the command; the
                    // API port is not used for this call.
                    var factClient = new HikvisionClient(controllerIp.ToString(), request.WebPort, request.Login, request.Password, connectTimeout);
                    serialNumber = await factClient.GetSerialNumber();
                    _logger.LogInformation("Recived serival number - " + serialNumber);
                }
                catch (InvalidCredentialsException ex)
                {
                    _logger.LogError(ex, "Error occured while trying to get controller serial number:");
                    var status = ControllerEditActionStatusCode.InvalidLoginOrPassword;
                    if (ex.IsLocked) status = ControllerEditActionStatusCode.ServerError;
                    return new ControllerEditCommandResult()
                    {
                        IsSuccessful = false,
                        Message = ex.Message,
                        Status = status
                    };
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Error occured while trying to get controller serial number:");
                    return new ControllerEditCommandResult()
                    {
                        IsSuccessful = false,
                        Message = ex.Message,
                        Status = ControllerEditActionStatusCode.ControllerConnectionError
                    };
                }

                // An out-of-range storage period, including 0 and negatives, falls back to 43200;
                // values from 1 to 86400 are kept.
                int eventStorage;
                if (request.EventStoragePeriod > 0 && request.EventStoragePeriod <= 86400)
                    eventStorage = request.EventStoragePeriod;
                else eventStorage = 43200;

                int inependentSwipeInterval;
                // Values from 1 to 65535 are kept; anything else becomes 10.
                if (request.InependentSwipeInterval > 0 && request.InependentSwipeInterval <= 65535)
                    inependentSwipeInterval = request.InependentSwipeInterval;
                else inependentSwipeInterval = 10;

                int recognitionInterval;
                // Values from 1 to 10 are kept; anything else, including 15 or 0, becomes 10.
                if (request.RecognitionInterval > 0 && request.RecognitionInterval <= 10)
                    recognitionInterval = request.RecognitionInterval;
                else recognitionInterval = 10;

                // The IP is stored as re-formatted by IPAddress rather than as typed. These
                // properties, serial number and password included, become the controller's
                // Settings string.
                var connectionProperties = new HikvisionControllerConnectionProperties()
                {
                    Ip = controllerIp.ToString(),
                    WebPort = request.WebPort,
                    ApiPort = request.ApiPort,
                    Login = request.Login,
                    Password = request.Password,
                    IsCustomAddressEnabled = request.IsFineTuningEnabled,
                    ServerAddress = serverIp.ToString(),
                    ServerPort = serverPort,
                    SerialNumber = serialNumber,
                    Buttons = buttons,
                    Timeout = connectTimeout,
                    StorageMode = request.StorageMode,
                    EventStoragePeriod = eventStorage,
                    InependentSwipeInterval = inependentSwipeInterval,
                    RecognitionInterval = recognitionInterval,
                    IsSendAddressEnabled = request.IsSendAddressEnabled
                };

                // This JSON string is later compared with the stored settings of other controllers
                // as plain text.
                var settings = JsonConvert.SerializeObject(connectionProperties);

                // SerializeForLog removes the Password key from this object before it is logged.
                _logger.LogInformation($"Connection properties: {SerializeForLog(connectionProperties)}");

                ControllerGroup? controllerGroup = null;
                // A group is looked up only when an id is given; otherwise the controller has no
                // group.
                if (request.ControllerGroupId != null)
                    controllerGroup = _controllerGroupRepository.GetGroupById(request.ControllerGroupId.Value);

                // The new controller starts disabled, and its id fields are filled only after the
                // server post and the local save.
                var controller = new Controller()
                {
                    Title = request.Title,
                    Settings = settings,
                    ControllerModel = ControllerModelEnum.HikVision,
                    WorkingMode = request.WorkingMode,
                    IsEnabled = false,
                    ControllerGroup = controllerGroup
                };

                _logger.LogInformation("Controller constructed: " + SerializeForLog(controller));

                // Only controllers that are not deleted and are of the Hikvision model count
                // toward the duplicate check.
                var editedControllers = _controllerRepository.GetAllControllers()
                    .Where(c => !c.IsDeleted && c.ControllerModel == ControllerModelEnum.HikVision);
                foreach (var editedController in editedControllers)
                {
                    var controllerSettings = JsonConvert.DeserializeObject<HikvisionControllerConnectionProperties>(editedController.Settings);
                    // Entries whose settings deserialize to null are skipped.
                    if (controllerSettings == null) continue;

                    // A duplicate needs both an equal title and a settings string that matches
                    // exactly. Because the settings hold the serial number, password and every
                    // tuning value, a change to any of them means the new controller is not a
                    // duplicate.
                    if (controller.Title == editedController.Title && controller.Settings == editedController.Settings)
                    {
                        _logger.LogError($"Controller with name {controller.Title} and same settings alredy exist, controller details: {editedController.Title} ({editedController.ExternalId})");
                        return new ControllerEditCommandResult()
                        {
                            IsSuccessful = false,
                            Message = "Password must be not empty",
                            Status = ControllerEditActionStatusCode.ControllerAlredyExist
                        };
                    }
                }

                // The server model carries the same settings JSON as its connection properties.
                var controllerModel = new ControllerModel()
                {
                    ConnectionProperties = controller.Settings,
                    IsDeleted = controller.IsDeleted,
                    Model = controller.ControllerModel,
                    WorkingMode = controller.WorkingMode,
                    Title = controller.Title
                };

                // The post comes before the local save, so an HTTP failure here leaves nothing
                // stored locally.
                ControllerModel postResult = await _client.PostControllerAsync(controllerModel);

                // The id returned by the server becomes the external id kept with the local
                // record.
                controller.ExternalId = postResult.Id;

                _logger.LogInformation("Controller was successfully sent to server!");
                // Save returns the local id, which is written back onto the controller before it
                // is published.
                controller.InternalId = _controllerRepository.Save(controller);

                _logger.LogInformation($"Controller {controller} was successfully added to db!");

                var notification = new ControllerChangedNotification()
                {
                    EventType = ModelChangedEventType.Created,
                    Controller = controller,
                };
                // Published only after both ids are set, so listeners receive the fully stored
                // controller.
                await _mediator.Publish(notification);

                return new ControllerEditCommandResult()
                {
                    IsSuccessful = true,
                    Message = "Controller updated",
                    Status = ControllerEditActionStatusCode.Succsess
                };
            }
            catch (HttpRequestException ex)
            {
                _logger.LogError(ex, "Failed to save controller on server");
                _logger.LogError($"Response status code: {ex.StatusCode}");
                // No status code means no response came back, which is reported as a connection
                // error; any response status is reported as a server error.
                if (!ex.StatusCode.HasValue)
                    return new ControllerEditCommandResult()
                    {
                        IsSuccessful = false,
                        Message = ex.Message,
                        Status = ControllerEditActionStatusCode.ServerConnectionError
                    };
                return new ControllerEditCommandResult()
                {
                    IsSuccessful = false,
                    Message = ex.Message,
                    Status = ControllerEditActionStatusCode.ServerError
                };
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Unknown error occured: ");
                return new ControllerEditCommandResult()
                {
                    IsSuccessful = false,
                    Message = ex.Message,
                    Status = ControllerEditActionStatusCode.NoButtonsGiven
                };
            }
        }

        /// <summary>
        /// Turns a value into one-line JSON for the log. Reference loops are ignored so that
        /// objects pointing back to each other do not make serialization throw. Only the top-level
        /// Password and Settings keys are removed; Settings goes too because its JSON holds the
        /// password.
        /// </summary>
        private static string SerializeForLog(object value)
        {
            var json = JObject.FromObject(value, JsonSerializer.Create(new JsonSerializerSettings()
            {
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore
            }));
            json.Remove("Password");
            json.Remove("Settings");
            return json.ToString(Formatting.None);
        }
    }
}
