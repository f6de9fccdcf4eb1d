/*
 * Reads the serial number of the sensor on this machine through a short-lived ZKFPEngXClass.
 * Checks return at the first failure with a status code, and the whole body runs inside
 * ControllerCommands.Guard. The stored settings tie the controller to this computer's host name
 * along with its serial number and the requested threshold.
 */
using Biometric.ApiClient;
using Biometric.Application.Models;
using Biometric.Core.Enums;
using Biometric.Core.Interfaces.ControllerServices;
using Biometric.Core.Interfaces.Repositories;
using Biometric.Core.Models;
using MediatR;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using ZKFPEngXControl;
using static Biometric.Application.Requests.Controllers.Command.ControllerCommands;

namespace Biometric.Application.Requests.Controllers.Command.CreateZKController
{
    /// <summary>
    /// Registers the fingerprint sensor plugged into this computer: reads its serial number, refuses one
    /// that is already registered, posts the controller to the server and saves it locally (disabled).
    /// </summary>
    public class CreateZKControllerCommandHandler : IRequestHandler<CreateZKControllerCommand, ControllerEditCommandResult>
    {
        private readonly ILogger<CreateZKControllerCommandHandler> _logger;
        private readonly IMediator _mediator;
        private readonly IControllerRepository _controllerRepository;
        private readonly IClient _client;
        private readonly IZKControllerService _zkControllerService;

        public CreateZKControllerCommandHandler(ILogger<CreateZKControllerCommandHandler> logger, IMediator mediator,
            IControllerRepository controllerRepository, IClient client, IZKControllerService zkControllerService)
        {
            _logger = logger;
            _mediator = mediator;
            _controllerRepository = controllerRepository;
            _client = client;
            _zkControllerService = zkControllerService;
        }

        public Task<ControllerEditCommandResult> Handle(CreateZKControllerCommand request, CancellationToken cancellationToken)
        {
            return ControllerCommands.Guard(_logger, async () =>
            {
                // The whole command, every field included, is written to the log as JSON.
                _logger.LogInformation($"Recived create ZK command, command: {JsonConvert.SerializeObject(request)}");
                if (string.IsNullOrWhiteSpace(request.Title))
                    return Result(ControllerEditActionStatusCode.WrongTitle, "Title must not be empty");
                // Accepted thresholds are 50 to 100 inclusive; 49 and 101 fail.
                if (request.Threshold < 50 || request.Threshold > 100)
                    return Result(ControllerEditActionStatusCode.IncorrectThreshold, "Incorrect Threshold value");
                // The serial number is read by starting the engine, which a running sensor holds.
                if (_zkControllerService.IsControllerActive)
                    return Result(ControllerEditActionStatusCode.SomeControllerAlredyStarted, "A ZK controller is already running. Stop it and try again");

                // A fresh engine object is created for this one read and set up before InitEngine
                // is called.
                var engine = new ZKFPEngXClass { FPEngineVersion = "10" };
                var initResult = engine.InitEngine();
                var serialNumber = engine.SensorSN;
                // EndEngine runs before the result is checked, so the engine is released after a
                // failed start as well as a successful one.
                engine.EndEngine();
                // A nonzero InitEngine result is a failure, and its code goes into the message;
                // the serial number read is then ignored.
                if (initResult != 0)
                    return Result(ControllerEditActionStatusCode.ControllerConnectionError, $"Can't initiate FP engine! InitEngine return is {initResult}");
                // Initialization can succeed yet give no serial number, which is reported
                // separately.
                if (string.IsNullOrEmpty(serialNumber))
                    return Result(ControllerEditActionStatusCode.SerialNumberError, "Failed to read controller serial number");

                // Duplicates are non-deleted ZK controllers whose Settings JSON carries the same
                // serial number; a deleted one doesn't block registering the sensor again.
                if (_controllerRepository.GetAllControllers().Any(c => !c.IsDeleted && c.ControllerModel == ControllerModelEnum.ZK
                        && JsonConvert.DeserializeObject<ZKControllerConnectionProperties>(c.Settings)?.SerialNumber == serialNumber))
                    return Result(ControllerEditActionStatusCode.ControllerAlredyExist, $"Controller with serial number {serialNumber} alredy exist");

                // The settings bind the controller to this computer's host name as well as to the
                // serial number; the controller starts disabled with the requested working mode.
                var controller = new Controller
                {
                    Title = request.Title,
                    Settings = JsonConvert.SerializeObject(new ZKControllerConnectionProperties
                    {
                        SerialNumber = serialNumber,
                        ComputerName = System.Net.Dns.GetHostName(),
                        Threshold = request.Threshold
                    }),
                    ControllerModel = ControllerModelEnum.ZK,
                    WorkingMode = request.WorkingMode,
                    IsEnabled = false
                };
                _logger.LogInformation($"Controller {controller.Title} constructed");
                return await ControllerCommands.Register(controller, _client, _controllerRepository, _mediator);
            });
        }
    }
}
