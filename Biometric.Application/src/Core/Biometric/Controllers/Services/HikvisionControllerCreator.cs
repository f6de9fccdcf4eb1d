/*
 * Validates a request to add a Hikvision controller, registers it on the remote server and then
 * stores the server's version locally. CreateController checks title, address, ports, login and
 * password in that order, and returns on the first failure with a matching status code. Valid
 * input becomes a JSON connection-settings string. That string is compared against existing
 * Hikvision controllers to reject an exact duplicate, then the controller is posted through the
 * API client, mapped back together with the current licenses and saved via the entity provider.
 * Failures, including exceptions, come back as a ControllerEditCommandResult instead of
 * propagating.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Biometric.Application.Core.Biometric.Exceptions;
using Biometric.Application.Core.Biometric.Models;
using Biometric.Application.Core.DTOs;
using Biometric.Application.Core.Entity;
using Biometric.Application.Core.Entity.Models;
using Biometric.Application.Core.Exceptions;
using Biometric.Application.Core.Mapping;
using Biometric.Application.Core.Settings;
using Microsoft.Extensions.Logging;
using Biometric.ApiClient;
using Biometric.ApiClient.Models;
using Newtonsoft.Json;
using Controller = Biometric.Application.Core.Entity.Models.Controller;

namespace Biometric.Application.Core.Biometric.Controllers.Services;

public sealed class HikvisionControllerCreator
{
    private readonly ILogger<HikvisionControllerCreator> _logger;
    
    private readonly IEntityProvider _entityProvider;

    private readonly IClient _client;

    private readonly Mapper _mapper;

    public HikvisionControllerCreator(
        ILogger<HikvisionControllerCreator> logger,
        IEntityProvider entityProvider,
        IClient client,
        Mapper mapper
    )
    {
        _logger = logger;
        _entityProvider = entityProvider;
        _client = client;
        _mapper = mapper;
    }

    /// <summary>
    /// Validation failures return early. HttpRequestException is split by whether a status code was
    /// received, and any other exception maps to UnknownError. Local storage happens only after the
    /// server call returns, so a failed post leaves the local store unchanged.
    /// </summary>
    public async Task<ControllerEditCommandResult> CreateController(CreateHikvisionControllerDto controllerDto)
    {
        try
        {
            _logger.LogInformation("Trying to create Hikvision controller...");
            // Whitespace-only titles count as empty, so "  " yields WrongTitle.
            if (string.IsNullOrWhiteSpace(controllerDto.Title))
            {
                return new ControllerEditCommandResult()
                {
                    IsSuccessful = false,
                    Message = "Title must not be empty",
                    Status = ControllerEditActionStatusCode.WrongTitle
                };
            }

            if (string.IsNullOrWhiteSpace(controllerDto.Address))
            {
                return new ControllerEditCommandResult()
                {
                    IsSuccessful = false,
                    Message = "Address must not be empty",
                    Status = ControllerEditActionStatusCode.WrongAddress
                };
            }

            // TryParse accepts IPv4 and IPv6 literals but not host names, so a DNS name fails
            // here. Both this check and the empty check report WrongAddress.
            if (!IPAddress.TryParse(controllerDto.Address, out var ip))
            {
                return new ControllerEditCommandResult
                {
                    IsSuccessful = false,
                    Message = "Address must contain a valid ip address",
                    Status = ControllerEditActionStatusCode.WrongAddress
                };
            }

            // The accepted range is 1 to 65534. Zero and negatives fail, and 65535 fails too
            // because the upper bound is exclusive.
            if (controllerDto.WebPort <= 0 || controllerDto.WebPort >= 65535)
            {
                return new ControllerEditCommandResult
                {
                    IsSuccessful = false,
                    Message = "Incorrect WebPort",
                    Status = ControllerEditActionStatusCode.WrongWebPort
                };
            }

            if (controllerDto.ApiPort <= 0 || controllerDto.ApiPort >= 65535)
            {
                return new ControllerEditCommandResult()
                {
                    IsSuccessful = false,
                    Message = "Incorrect ApiPort",
                    Status = ControllerEditActionStatusCode.WrongApiPort
                };
            }

            if (string.IsNullOrWhiteSpace(controllerDto.Login))
            {
                return new ControllerEditCommandResult
                {
                    IsSuccessful = false,
                    Message = "Login must be not empty",
                    Status = ControllerEditActionStatusCode.WrongLogin
                };
            }

            // Unlike Login, Password is checked with IsNullOrEmpty, so a password made only of
            // spaces is accepted.
            if (string.IsNullOrEmpty(controllerDto.Password))
            {
                return new ControllerEditCommandResult()
                {
                    IsSuccessful = false,
                    Message = "Password must be not empty",
                    Status = ControllerEditActionStatusCode.WrongPassword
                };
            }

            // Ip is written from the parsed address rather than the raw input, so the canonical
            // text is stored; for example, IPv6 "0:0:0:0:0:0:0:1" becomes "::1". This exact string
            // is also what the duplicate check compares.
            string settings = JsonConvert.SerializeObject(new HikvisionControllerConnectionProperties
            {
                Ip = ip.ToString(),
                WebPort = controllerDto.WebPort,
                ApiPort = controllerDto.ApiPort,
                Login = controllerDto.Login,
                Password = controllerDto.Password
            });
            // Logs the same fields without Password, so the password is not written to the log.
            _logger.LogInformation("Connection properties: " + JsonConvert.SerializeObject(new
            {
                Ip = ip.ToString(),
                controllerDto.WebPort,
                controllerDto.ApiPort,
                controllerDto.Login
            }));

            // New controllers start with IsEnabled false, and Id is not assigned here.
            var controllerModel = new Controller
            {
                Title = controllerDto.Title,
                Settings = settings,
                ControllerModel = ControllerModelEnum.HikVision,
                WorkingMode = controllerDto.WorkingMode,
                IsEnabled = false
            };
            _logger.LogInformation("Controller constructed: " + JsonConvert.SerializeObject(new
            {
                controllerModel.Title,
                controllerModel.ControllerModel,
                controllerModel.WorkingMode,
                controllerModel.IsEnabled
            }));

            // Only Hikvision controllers take part in the duplicate check; controllers of other
            // models are not compared.
            var controllers = _entityProvider.GetControllers().Where(c => c.ControllerModel == ControllerModelEnum.HikVision);

            foreach (var controller in controllers)
            {
                var properties =
                    JsonConvert.DeserializeObject<HikvisionControllerConnectionProperties>(controller.Settings);

                // Settings that deserialize to null, such as the JSON literal null, are skipped.
                // Settings that are not valid JSON throw and end in the UnknownError branch.
                if (properties == null)
                {
                    continue;
                }

                // A duplicate needs both the same title and identical settings JSON. A difference
                // in any single field, even just the password, is enough to pass.
                if (controllerModel.Title == controller.Title && controllerModel.Settings == controller.Settings)
                {
                    _logger.LogError(
                        $"Controller with name {controllerModel.Title} and same settings alredy exist, controller details: {controller.Title} ({controller.Id})");

                    return new ControllerEditCommandResult()
                    {
                        IsSuccessful = false,
                        Message = "Controller with the same name and settings already exists",
                        Status = ControllerEditActionStatusCode.ControllerAlredyExist
                    };
                }
            }

            // The controller is sent to the server first. The locally stored entity is built from
            // the server's response plus the current license list, not from controllerModel.
            ControllerModel controllerModelDto = await _client.PostControllerAsync(_mapper.Map(controllerModel));
            Controller newController = _mapper.Map(controllerModelDto, _entityProvider.GetLicenses());

            _logger.LogInformation("Controller was successfully sent to server!");
            _entityProvider.AddOrUpdate(newController);
            _logger.LogInformation("Controller was successfully added to db!");

            return new ControllerEditCommandResult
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
            // A null StatusCode means no HTTP response was received, for example when the host is
            // unreachable, so it is reported as a connection error. Any received error status
            // becomes ServerError.
            if (ex.StatusCode == null)
            {
                return new ControllerEditCommandResult
                {
                    IsSuccessful = false,
                    Message = ex.Message,
                    Status = ControllerEditActionStatusCode.ServerConnectionError
                };
            }

            return new ControllerEditCommandResult
            {
                IsSuccessful = false,
                Message = ex.Message,
                Status = ControllerEditActionStatusCode.ServerError
            };
        }
        catch (Exception ex)
        {
            // Also covers mapper, JSON and storage failures, and returns the exception message to
            // the caller.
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
