/*
 * Flattened attendance data sent through MediatR to a handler that returns
 * ProcessMobileRequestCommandResult; MobileEndpoints copies Pmid from the request envelope and
 * every other field from its Attendance object.
 */
using MediatR;

namespace Biometric.WebAPI.Requests.ProcessMobileRequest;

public class ProcessMobileRequestCommand : IRequest<ProcessMobileRequestCommandResult>
{
    public Guid Pmid { get; set; }
    public Guid Id { get; set; }
    public Guid TerminalGroupId { get; set; }
    public DateTimeOffset OpenedAt { get; set; }
    public DateTimeOffset? ClosedAt { get; set; }
    public Guid EmployeeId { get; set; }
    public Guid RoleId { get; set; }
    public bool IsSentToTerminal { get; set; }
}
