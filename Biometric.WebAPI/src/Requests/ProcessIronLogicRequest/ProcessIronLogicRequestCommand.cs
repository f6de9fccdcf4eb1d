/*
 * Wraps a raw request body as a MediatR request answered with
 * ProcessIronLogicRequestCommandResult.
 */
using MediatR;

namespace Biometric.WebAPI.Requests.ProcessIronLogicRequest;

public class ProcessIronLogicRequestCommand : IRequest<ProcessIronLogicRequestCommandResult>
{
    public string RequestBody { get; set; }
}
