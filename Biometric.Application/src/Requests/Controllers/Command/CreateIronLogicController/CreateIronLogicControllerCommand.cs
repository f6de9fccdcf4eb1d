/*
 * Carries a new IronLogic controller's title, address, credentials and optional timing and server
 * settings as a MediatR request that is answered with a ControllerEditCommandResult.
 */
using MediatR;

namespace Biometric.Application.Requests.Controllers.Command.CreateIronLogicController
{
    public class CreateIronLogicControllerCommand : IRequest<ControllerEditCommandResult>
    {
        /// <summary>
        /// The setters are internal, so only code in this assembly can fill in the command.
        /// </summary>
        public string Title { get; internal set; } = null!;
        public string Address { get; internal set; } = null!;
        public string Login { get; internal set; } = null!;
        public string Password { get; internal set; } = null!;
        public int? Timeout { get; internal set; }
        public int? Period { get; internal set; }
        public bool IsFineTuningEnabled { get; internal set; }
        public string? ServerAddress { get; internal set; }
        public int? ServerPort { get; internal set; }
    }
}
