/*
 * Validates edits to an existing Hikvision controller, sends them to the remote server as a patch
 * and stores the server's result locally. SaveChanges runs the same field checks as controller
 * creation, in the same order and with the same status codes. It then builds a controller that
 * keeps the existing identity and model but takes the new title, working mode and settings. There
 * is no duplicate check here. The server response is mapped back with the current licenses and
 * applied to the caller's controller before saving, and exceptions are turned into result objects.
 */
using System;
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

public sealed class HikvisionControllerEditor
{
    private readonly ILogger<HikvisionControllerEditor> _logger;
    
    private readonly IEntityProvider _entityProvider;

    private readonly IClient _client;

    private readonly Mapper _mapper;

    public HikvisionControllerEditor(
        ILogger<HikvisionControllerEditor> logger, 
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
    /// controllerDto supplies the new values. controllerToWrite supplies Id, InternalId and
    /// ControllerModel, and is the instance that ends up stored. Nothing is written locally unless
    /// PatchControllerAsync returns.
    /// </summary>
    public async Task<ControllerEditCommandResult> SaveChanges(CreateHikvisionControllerDto controllerDto, Controller controllerToWrite)
    {
        try
        {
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

            if (!IPAddress.TryParse(controllerDto.Address, out var ip))
            {
                return new ControllerEditCommandResult
                {
                    IsSuccessful = false,
                    Message = "Address must contain a valid ip address",
                    Status = ControllerEditActionStatusCode.WrongAddress
                };
            }

            // Ports must be 1 to 65534; for example, 65535 is rejected as WrongWebPort.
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

            // Only null or empty fails, so a whitespace password passes, unlike Login.
            if (string.IsNullOrEmpty(controllerDto.Password))
            {
                return new ControllerEditCommandResult()
                {
                    IsSuccessful = false,
                    Message = "Password must be not empty",
                    Status = ControllerEditActionStatusCode.WrongPassword
                };
            }

            // Ip comes from the parsed address, so the canonical text is stored rather than the
            // raw input.
            var hikProperties = new HikvisionControllerConnectionProperties
            {
                Ip = ip.ToString(),
                WebPort = controllerDto.WebPort,
                ApiPort = controllerDto.ApiPort,
                Login = controllerDto.Login,
                Password = controllerDto.Password
            };

            // Id and InternalId are copied so the server patches the existing record. IsEnabled is
            // not assigned in this model.
            var controllerModel = new Controller()
            {
                Id = controllerToWrite.Id,
                InternalId = controllerToWrite.InternalId,
                
                Title = controllerDto.Title,
                ControllerModel = controllerToWrite.ControllerModel,
                WorkingMode = controllerDto.WorkingMode,
                Settings = JsonConvert.SerializeObject(hikProperties)
            };

            ControllerModel controllerModelDto = await _client.PatchControllerAsync(_mapper.Map(controllerModel));
            // The local update comes from the server response, not from controllerModel, and is
            // mapped together with the current licenses.
            Controller updatedController = _mapper.Map(controllerModelDto, _entityProvider.GetLicenses());
            
            // ApplyChanges is called on the caller's instance, and that same instance is stored,
            // so callers holding controllerToWrite keep working with the stored object.
            controllerToWrite.ApplyChanges(updatedController);
            _entityProvider.AddOrUpdate(controllerToWrite);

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
            // No status code means no response arrived, for example when the server is
            // unreachable, and maps to ServerConnectionError. A received error status maps to
            // ServerError.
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
            // Other failures, such as in mapping or storage, end as UnknownError with the
            // exception message.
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
