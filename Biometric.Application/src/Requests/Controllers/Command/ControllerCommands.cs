using Biometric.ApiClient;
using Biometric.ApiClient.Models;
using Biometric.Application.Notifications;
using Biometric.Core.Enums;
using Biometric.Core.Interfaces.Repositories;
using Biometric.Core.Models;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Biometric.Application.Requests.Controllers.Command
{
    /// <summary>
    /// What the newer create and edit handlers share: their results, their errors and the registration of
    /// a new controller.
    /// </summary>
    internal static class ControllerCommands
    {
        public static ControllerEditCommandResult Result(ControllerEditActionStatusCode status, string message, bool isSuccessful = false) =>
            new() { IsSuccessful = isSuccessful, Message = message, Status = status };

        /// <summary>
        /// A server that does not answer is ServerConnectionError, one that refuses ServerError, anything
        /// else UnknownError.
        /// </summary>
        public static async Task<ControllerEditCommandResult> Guard(ILogger logger, Func<Task<ControllerEditCommandResult>> handle)
        {
            try
            {
                return await handle();
            }
            catch (HttpRequestException e)
            {
                logger.LogError(e, "Failed to save controller on server");
                return Result(e.StatusCode is null ? ControllerEditActionStatusCode.ServerConnectionError : ControllerEditActionStatusCode.ServerError, e.Message);
            }
            catch (Exception e)
            {
                logger.LogError(e, "Unknown error occured: ");
                return Result(ControllerEditActionStatusCode.UnknownError, e.Message);
            }
        }

        /// <summary>
        /// Posts the new controller to the server, saves it locally with the server's id and announces it.
        /// </summary>
        public static async Task<ControllerEditCommandResult> Register(Controller controller, IClient client, IControllerRepository repository, IMediator mediator)
        {
            var posted = await client.PostControllerAsync(new ControllerModel
            {
                ConnectionProperties = controller.Settings,
                Model = controller.ControllerModel,
                WorkingMode = controller.WorkingMode,
                Title = controller.Title
            });
            controller.ExternalId = posted.Id;
            controller.InternalId = repository.Save(controller);
            await mediator.Publish(new ControllerChangedNotification { EventType = ModelChangedEventType.Created, Controller = controller });
            return Result(ControllerEditActionStatusCode.Succsess, "Controller created", true);
        }
    }
}
