/*
 * Registers the fingerprint sensor attached to this machine as a new ZK controller.
 * CreateController refuses while any ZK controller is active, and it reads the sensor serial
 * number by briefly starting the ZKFPEngX engine. It then rejects a serial number already stored
 * in the settings of a local ZK controller. Otherwise it builds a controller whose Settings JSON
 * holds the serial and host name, posts it to the server and stores the server's copy locally.
 * Failures are returned as a ControllerEditCommandResult rather than thrown, with statuses that
 * separate connection, server and controller errors.
 */
namespace Biometric.Application.Core.Biometric.Controllers
{
    using global::Biometric.Application.Core.DTOs;
    using global::Biometric.Application.Core.Entity;
    using global::Biometric.Application.Core.Entity.Models;
    using global::Biometric.Application.Core.Exceptions;
    using global::Biometric.Application.Core.Biometric.Controllers.Services;
    using global::Biometric.Application.Core.Mapping;
    using global::Biometric.Application.Core.Services;
    using global::Biometric.Application.Core.Settings;
    using global::Biometric.ApiClient;
    using Microsoft.Extensions.Logging;
    using Newtonsoft.Json;
    using System;
    using System.Linq;
    using System.Threading.Tasks;

    public sealed class ZKControllerCreator : IDisposable
    {
        private readonly ControllerManagmentService _controllerManagmentService;
        private readonly IEntityProvider _entityProvider;
        private readonly SettingsProvider _settingsProvider;
        private readonly IClient _client;
        private readonly Mapper _mapper;
        private readonly ILogger<ZKControllerCreator> _logger;
        /// <summary>
        /// Set by GetSerialNumber; StopEngine ends the engine but leaves the instance in the field,
        /// and only the InitEngine failure path clears it.
        /// </summary>
        private ZKFPEngXControl.ZKFPEngX _ZK;
        /// <summary>
        /// Cache database handle passed to FreeFPCacheDB whenever the engine is stopped.
        /// </summary>
        private int _zkDBHandle;

        public ZKControllerCreator(
            ILogger<ZKControllerCreator> logger,
            ControllerManagmentService controllerManagmentService,
            IEntityProvider entityProvider,
            SettingsProvider settingsProvider,
            IClient client,
            Mapper mapper)
        {
            _logger = logger;
            _controllerManagmentService = controllerManagmentService;
            _entityProvider = entityProvider;
            _settingsProvider = settingsProvider;
            _client = client;
            _mapper = mapper;
        }

        private string GetSerialNumber()
        {
            // Shuts down any engine left from an earlier call before a new instance replaces the
            // field.
            StopEngine();

            _ZK = new ZKFPEngXControl.ZKFPEngXClass()
            {
                FPEngineVersion = "10",
                Threshold = 75
            };
            var initEngineRes = _ZK.InitEngine();
            // Any nonzero InitEngine result counts as failure. The engine is ended and the field
            // cleared so StopEngine will not touch it, and the return code goes into the message.
            if (initEngineRes != 0)
            {
                _ZK.EndEngine();
                _ZK = null;
                throw new ControllerException(
                    $"Can't initiate FP engine! Check the fingerprint sensor. " +
                    $"InitEngine return is {initEngineRes}",
                    ControllerEditActionStatusCode.ControllerConnectionError);
            }

            // The serial is read while the engine runs and the engine is stopped at once, so it
            // stays running only for this read.
            var sensorSN = _ZK.SensorSN;
            StopEngine();

            // A null or empty serial becomes a connection error; the engine has already been
            // stopped by this point.
            if (string.IsNullOrEmpty(sensorSN))
            {
                throw new ControllerException(
                    $"Failed to read controller serial number! Try to reconnect controller!",
                    ControllerEditActionStatusCode.ControllerConnectionError);
            }

            _logger.LogInformation("FP engine initiated. Sensor SN: " + sensorSN);
            return sensorSN;
        }

        /// <summary>
        /// Steps run in order and stop at the first exception, so nothing is posted or stored until
        /// the active-controller, serial, uniqueness and host name checks have all passed.
        /// </summary>
        public async Task<ControllerEditCommandResult> CreateController(CreateZKControllerDto createZKControllerDto)
        {
            try
            {
                _logger.LogInformation($"Trying to create controller with data {JsonConvert.SerializeObject(createZKControllerDto)}");

                // This check comes before the sensor is touched, so the engine is never started
                // while a ZK controller is active.
                if (_controllerManagmentService.GetActiveControllers(ControllerModelEnum.ZK).Count() > 0)
                {
                    throw new ControllerException("One or more ZK controllers are alredy running. Stop it and try again", ControllerEditActionStatusCode.SomeControllerAlredyStarted);
                }

                var sensorSN = string.Empty;
                sensorSN = GetSerialNumber();

                // Only ZK controllers are scanned, and each one's Settings is read as
                // ZKControllerConnectionProperties JSON.
                var zkControllers = _entityProvider.GetControllers().Where(c => c.ControllerModel == ControllerModelEnum.ZK);

                foreach (var controller in zkControllers)
                {
                    var properties = JsonConvert.DeserializeObject<ZKControllerConnectionProperties>(controller.Settings);

                    // A null deserialization result is skipped. An exception thrown by
                    // deserialization ends up in the generic catch and is reported as
                    // UnknownError.
                    if (properties != null && sensorSN == properties.SerialNumber)
                    {
                        _logger.LogError($"Controller with this serial number alredy exist, controller details: {controller.Title} ({controller.Id})");
                        throw new ControllerException($"Controller with serial number {sensorSN} alredy exist", ControllerEditActionStatusCode.ControllerAlredyExist);
                    }
                }

                // The host name is stored beside the serial and used in the default title. For
                // example, host LAB-PC with a null or empty requested title gives the title "ZK
                // LAB-PC".
                var computerName = System.Net.Dns.GetHostName();

                if (string.IsNullOrEmpty(computerName))
                {
                    throw new ControllerException($"Failed to get computer host name", ControllerEditActionStatusCode.UnknownError);
                }

                var connectionProperties = new ZKControllerConnectionProperties()
                {
                    SerialNumber = sensorSN,
                    ComputerName = computerName
                };

                var properitesJson = JsonConvert.SerializeObject(connectionProperties);
                _logger.LogInformation("Connection properties: " + JsonConvert.SerializeObject(connectionProperties));

                var controllerEntity = new Controller()
                {
                    Title = string.IsNullOrEmpty(createZKControllerDto.Title) ? $"ZK {computerName}" : createZKControllerDto.Title,
                    ControllerModel = ControllerModelEnum.ZK,
                    WorkingMode = createZKControllerDto.WorkingMode,
                    Settings = properitesJson
                };
                _logger.LogInformation($"Controller constructed: {JsonConvert.SerializeObject(controllerEntity)}");

                // The local entity is mapped to the API model and posted; the server's response,
                // mapped together with the local licenses, is what gets stored.
                var createdController = await _client.PostControllerAsync(_mapper.Map(controllerEntity));

                var controllerDB = _mapper.Map(createdController, _entityProvider.GetLicenses());

                _logger.LogInformation("Controller was successfully sent to server!");
                // Local storage happens only after the server accepted the controller, so a server
                // failure leaves nothing stored locally.
                _entityProvider.AddOrUpdate(controllerDB);
                _logger.LogInformation("Controller was successfully added to db!");

                return new ControllerEditCommandResult()
                {
                    IsSuccessful = true,
                    Message = "Controller updated",
                    Status = ControllerEditActionStatusCode.Succsess
                };
            }
            catch (System.Net.Http.HttpRequestException ex)
            {
                _logger.LogError(ex, "Failed to save controller on server");
                _logger.LogError($"Response status code: {ex.StatusCode}");

                // A null StatusCode means no status code came back, which is reported as a
                // connection error. Any status code, for example 500, becomes ServerError.
                if (ex.StatusCode is null)
                {
                    return new ControllerEditCommandResult()
                    {
                        IsSuccessful = false,
                        Message = ex.Message,
                        Status = ControllerEditActionStatusCode.ServerConnectionError,
                    };
                }
                return new ControllerEditCommandResult()
                {
                    IsSuccessful = false,
                    Message = ex.Message,
                    Status = ControllerEditActionStatusCode.ServerError,
                };
            }
            catch (ControllerException ex)
            {
                // Covers every ControllerException thrown above, and one without a status code
                // falls back to UnknownError.
                _logger.LogError(ex, "Failed to start controller");
                return new ControllerEditCommandResult()
                {
                    IsSuccessful = false,
                    Message = ex.Message,
                    Status = ex.StatusCode ?? ControllerEditActionStatusCode.UnknownError
                };
            }
            catch (Exception ex)
            {
                // Any other failure, such as from deserialization, mapping or local storage, is
                // reported as UnknownError with the exception's message.
                _logger.LogError(ex, "Unknown error occured: ");
                return new ControllerEditCommandResult()
                {
                    IsSuccessful = false,
                    Message = ex.Message,
                    Status = ControllerEditActionStatusCode.UnknownError
                };
            }
        }

        private void StopEngine()
        {
            if (_ZK is not null)
            {
                // Capture is cancelled and the cache freed before EndEngine. Because the field is
                // not cleared, a later call repeats these steps on the same instance.
                _ZK.CancelCapture();
                _ZK.FreeFPCacheDB(_zkDBHandle);
                _ZK.EndEngine();
            }
        }

        public void Dispose()
        {
            _logger.LogInformation("Disposing ZK fp engine...");
            // Stops any engine still held by the field.
            StopEngine();
        }
    }
}
