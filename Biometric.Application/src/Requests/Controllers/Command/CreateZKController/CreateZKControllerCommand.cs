/*
 * MediatR request for a new controller carrying title, working mode and threshold; WorkingMode and
 * Threshold can only be set inside this assembly.
 */
using Biometric.Core.Enums;
using MediatR;

namespace Biometric.Application.Requests.Controllers.Command.CreateZKController
{
    public class CreateZKControllerCommand : IRequest<ControllerEditCommandResult>
    {
        public string Title { get; set; }
        public WorkingMode WorkingMode { get; internal set; }
        public int Threshold { get; internal set; }
        public CreateZKControllerCommand()
        {

        }
    }
}
