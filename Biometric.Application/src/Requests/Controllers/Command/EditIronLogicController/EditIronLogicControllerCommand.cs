/*
 * A MediatR request holding the editable IronLogic controller fields. Every setter is internal, so
 * only code inside this assembly can fill it.
 */
using Biometric.Core.Enums;
using MediatR;

namespace Biometric.Application.Requests.Controllers.Command.EditIronLogicController
{
    public class EditIronLogicControllerCommand : IRequest<ControllerEditCommandResult>
    {
        public int ControllerInternalId { get; internal set; }
        public string Title { get; internal set; }
        public string Address { get; internal set; }
        public string Login { get; internal set; }
        public string Password { get; internal set; }
        public int? Timeout { get; internal set; }
        /// <summary>
        /// Period and Timeout are nullable; when either is absent, the handler falls back to a
        /// default.
        /// </summary>
        public int? Period { get; internal set; }
        public bool IsFineTuningEnabled { get; internal set; }
        public string ServerAddress { get; internal set; }
        public int? ServerPort { get; internal set; }
    }
}
