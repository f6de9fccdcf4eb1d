/*
 * Mediator request to edit a controller by internal id, answered with a
 * ControllerEditCommandResult.
 */
using Biometric.Core.Enums;
using Biometric.Core.Models;
using MediatR;

namespace Biometric.Application.Requests.Controllers.Command.EditZKController
{
    public class EditZKControllerCommand : IRequest<ControllerEditCommandResult>
    {
        public int ControllerInternalId { get; set; }
        public string? Title { get; set; }
        /// <summary>
        /// Internal setter: only code in this assembly can assign it, as with Threshold.
        /// </summary>
        public WorkingMode WorkingMode { get; internal set; }
        public int Threshold { get; internal set; }
    }
}
