/*
 * Carries a raw request body to a MediatR handler that returns nothing.
 */
using MediatR;

namespace Biometric.WebAPI.Requests.ProcessHikvisionRequest;

public class ProcessHikvisionRequestCommand : IRequest
{
    public string RequestBody { get; set; }
}
