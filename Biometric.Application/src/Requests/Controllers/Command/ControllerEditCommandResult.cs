/*
 * Result returned for a controller edit command, carrying a required status code.
 */
using Biometric.Application.Core.Biometric.Models;
using Biometric.Core.Enums;

namespace Biometric.Application.Requests.Controllers.Command
{
    public class ControllerEditCommandResult : CommandResult
    {
        public required ControllerEditActionStatusCode Status { get; set; }
    }
}
