/*
 * Saves edits to a controller. It checks the DTO title, sends a merged copy of the controller to
 * the server through IClient, maps the server's reply back into a model using the stored licenses,
 * and applies that model to the caller's controller before storing it through IEntityProvider.
 * Each outcome, including each caught failure, is returned as a ControllerEditCommandResult
 * instead of being thrown, and its status code separates title errors, connection errors, server
 * errors and other exceptions.
 */
using Biometric.Application.Core.DTOs;
using Biometric.Application.Core.Entity.Models;
using Biometric.ApiClient;
using Biometric.Application.Core.Entity;
using Microsoft.Extensions.Logging;
using Biometric.Application.Core.Mapping;

namespace Biometric.Application.Core.Biometric.Controllers.Services
{

    public sealed class ZKControllerEditor
    {
        private readonly ILogger<ZKControllerEditor> _logger;
        private readonly IEntityProvider _entityProvider;
        private readonly IClient _client;
        private readonly Mapper _mapper;
        public ZKControllerEditor(ILogger<ZKControllerEditor> logger, IEntityProvider entityProvider, IClient client, Mapper mapper)
        {
            _logger = logger;
            _entityProvider = entityProvider;
            _client = client;
            _mapper = mapper;
        }

        public async Task<ControllerEditCommandResult> SaveChanges(CreateZKControllerDto controllerDto, Controller controllerToWrite)
        {
            try
            {
                // A title that is null, empty or whitespace is rejected before any server call,
                // and the passed controller is left untouched.
                if (String.IsNullOrWhiteSpace(controllerDto.Title))
                {
                    return new ControllerEditCommandResult() { IsSuccessful = false, Message = "Title must not be empty", Status = ControllerEditActionStatusCode.WrongTitle };
                }

                // A new Controller takes only the title and working mode from the DTO and keeps
                // the existing ids, model and settings, so controllerToWrite is not changed unless
                // the server call and mapping succeed.
                var controllerToUpdate = new Controller()
                {
                    Id = controllerToWrite.Id,
                    InternalId = controllerToWrite.InternalId,
                    Title = controllerDto.Title!,
                    ControllerModel = controllerToWrite.ControllerModel,
                    WorkingMode = controllerDto.WorkingMode,
                    Settings = controllerToWrite.Settings,
                };

                var updatedController =await _client.PatchControllerAsync(_mapper.Map(controllerToUpdate));
                var updatedModelController = _mapper.Map(updatedController, _entityProvider.GetLicenses());

                // The changes applied to the existing instance come from the server's reply, not
                // from the DTO; the instance is then added or updated in the provider.
                controllerToWrite.ApplyChanges(updatedModelController!);
                _entityProvider.AddOrUpdate(controllerToWrite);

                return new ControllerEditCommandResult() { IsSuccessful = true, Message = "Controller updated", Status = ControllerEditActionStatusCode.Succsess };
            }
            catch (HttpRequestException exception)
            {
                _logger.LogError(exception, "Failed to save controller on server");
                _logger.LogError($"Response status code: {exception.StatusCode}");

                // HttpRequestException carries no status code when no HTTP response was received,
                // and that case is reported as ServerConnectionError; a received error status
                // gives ServerError.
                if (exception.StatusCode == null)
                {
                    return new ControllerEditCommandResult() { IsSuccessful = false, Message = exception.Message, Status = ControllerEditActionStatusCode.ServerConnectionError };
                }

                return new ControllerEditCommandResult() { IsSuccessful = false, Message = exception.Message, Status = ControllerEditActionStatusCode.ServerError };
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, "Unknown error occured: ");
                return new ControllerEditCommandResult() { IsSuccessful = false, Message = exception.Message, Status = ControllerEditActionStatusCode.UnknownError };
            }
        }
    }
}
