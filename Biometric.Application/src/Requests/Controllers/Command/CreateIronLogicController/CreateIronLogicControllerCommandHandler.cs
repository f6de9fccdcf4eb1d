/*
 * Validation runs in a fixed order, and the first failing check returns its status code and
 * message without touching the repository or the server. The address and port the controller
 * should report to come from the request when fine tuning is on and from the terminal settings
 * otherwise. The checked values are packed into IronLogicControllerConnectionProperties and
 * serialized as the controller's Settings JSON; the whole body runs inside
 * ControllerCommands.Guard.
 */
using System.Net;
using Biometric.ApiClient;
using Biometric.Application.Models;
using Biometric.Core.Enums;
using Biometric.Core.Interfaces;
using Biometric.Core.Interfaces.Repositories;
using Biometric.Core.Models;
using MediatR;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using static Biometric.Application.Requests.Controllers.Command.ControllerCommands;

namespace Biometric.Application.Requests.Controllers.Command.CreateIronLogicController
{
    /// <summary>
    /// Registers an IronLogic controller: checks the address, login and the server it sends to (the
    /// terminal server unless fine tuning names another), refuses a second controller at one address,
    /// posts it to the server and saves it locally (disabled).
    /// </summary>
    public class CreateIronLogicControllerCommandHandler : IRequestHandler<CreateIronLogicControllerCommand, ControllerEditCommandResult>
    {
        private readonly ILogger<CreateIronLogicControllerCommandHandler> _logger;
        private readonly IMediator _mediator;
        private readonly IControllerRepository _controllerRepository;
        private readonly IClient _client;
        private readonly ISettingsProvider _settingsProvider;

        public CreateIronLogicControllerCommandHandler(ILogger<CreateIronLogicControllerCommandHandler> logger, IMediator mediator,
            IControllerRepository controllerRepository, IClient client, ISettingsProvider settingsProvider)
        {
            _logger = logger;
            _mediator = mediator;
            _controllerRepository = controllerRepository;
            _client = client;
            _settingsProvider = settingsProvider;
        }

        public Task<ControllerEditCommandResult> Handle(CreateIronLogicControllerCommand request, CancellationToken cancellationToken)
        {
            return ControllerCommands.Guard(_logger, async () =>
            {
                // The log line carries only the title and the address, leaving the password out.
                _logger.LogInformation($"Recived create IronLogic command, controller {request.Title} at {request.Address}");
                if (string.IsNullOrWhiteSpace(request.Title))
                    return Result(ControllerEditActionStatusCode.WrongTitle, "Title must not be empty");
                if (!IPAddress.TryParse(request.Address, out var ipAddress))
                    return Result(ControllerEditActionStatusCode.WrongAddress, "Address must contain a valid ip address");
                if (string.IsNullOrWhiteSpace(request.Login))
                    return Result(ControllerEditActionStatusCode.WrongLogin, "Login must be not empty");
                // The password only has to be non-empty, so, unlike the login, a whitespace-only
                // password passes.
                if (string.IsNullOrEmpty(request.Password))
                    return Result(ControllerEditActionStatusCode.WrongPassword, "Password must be not empty");

                // With fine tuning the request's address and port are taken as given; without it
                // the listener settings are used and the request's values are ignored.
                var serverAddress = request.IsFineTuningEnabled ? request.ServerAddress : _settingsProvider.ControllerListenerIp;
                var serverPort = request.IsFineTuningEnabled ? request.ServerPort : _settingsProvider.ControllerListenerPort;
                // The server address must parse as an IP address in both modes, so a host name is
                // rejected.
                if (!IPAddress.TryParse(serverAddress, out var serverIpAddress))
                    return Result(ControllerEditActionStatusCode.WrongAddress, "Server address must contain a valid ip address");
                // Accepted ports are 1 to 65534: null, 0, negatives and 65535 itself fail the
                // pattern.
                if (serverPort is null or <= 0 or >= 65535)
                    return Result(ControllerEditActionStatusCode.IncorrectServerPort, "Incorrect Server port");

                // Both addresses are stored in IPAddress's normalized text form, which is what the
                // duplicate check compares.
                var properties = new IronLogicControllerConnectionProperties
                {
                    Ip = ipAddress.ToString(),
                    Login = request.Login,
                    Password = request.Password,
                    // A missing or too short timeout is 10 seconds, a long one 200.
                    Timeout = request.Timeout is null or < 5 ? 10 : Math.Min(request.Timeout.Value, 200),
                    Period = request.Period ?? 10,
                    IsCustomAddressEnabled = request.IsFineTuningEnabled,
                    ServerAddress = serverIpAddress.ToString(),
                    ServerPort = serverPort.Value
                };
                // Every non-deleted IronLogic controller's Settings JSON is deserialized, and its
                // Ip is compared as a string with the new one. Deleted controllers don't block
                // reuse of an address, and a ZK controller's settings are never parsed here.
                if (_controllerRepository.GetAllControllers().Any(c => !c.IsDeleted && c.ControllerModel == ControllerModelEnum.IronLogic
                        && JsonConvert.DeserializeObject<IronLogicControllerConnectionProperties>(c.Settings)?.Ip == properties.Ip))
                    return Result(ControllerEditActionStatusCode.ControllerAlredyExist, $"Controller with address {properties.Ip} alredy exist");

                // The new controller starts disabled, with the serialized properties as its
                // Settings.
                var controller = new Controller
                {
                    Title = request.Title,
                    Settings = JsonConvert.SerializeObject(properties),
                    ControllerModel = ControllerModelEnum.IronLogic,
                    IsEnabled = false
                };
                _logger.LogInformation($"Controller {controller.Title} constructed");
                return await ControllerCommands.Register(controller, _client, _controllerRepository, _mediator);
            });
        }
    }
}
