/*
 * Maps a mobile attendance command onto a MobileAttendanceRequset and lets
 * IAttendanceOperationService process it. The caller gets a result object rather than an
 * exception.
 */
using Biometric.Core.Interfaces.TimeControl;
using Biometric.Core.Models.Attendances;
using Biometric.WebAPI.Requests.ProcessMobileRequest;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Biometric.Application.Requests.Attendances.Command.ProcessMobileRequest
{
    /// <summary>
    /// Opens or closes the attendance a mobile POS reports; a failure comes back as an error result.
    /// </summary>
    public class ProcessMobileRequestCommandHandler : IRequestHandler<ProcessMobileRequestCommand, ProcessMobileRequestCommandResult>
    {
        private readonly ILogger<ProcessMobileRequestCommandHandler> _logger;
        private readonly IAttendanceOperationService _attendanceOperationService;

        public ProcessMobileRequestCommandHandler(ILogger<ProcessMobileRequestCommandHandler> logger, IAttendanceOperationService attendanceOperationService)
        {
            _logger = logger;
            _attendanceOperationService = attendanceOperationService;
        }

        public async Task<ProcessMobileRequestCommandResult> Handle(ProcessMobileRequestCommand command, CancellationToken cancellationToken)
        {
            try
            {
                // Fields are copied one to one, with no checks in this handler.
                await _attendanceOperationService.ProcessMobileAttendance(new MobileAttendanceRequset
                {
                    Pmid = command.Pmid,
                    Id = command.Id,
                    TerminalGroupId = command.TerminalGroupId,
                    OpenedAt = command.OpenedAt,
                    ClosedAt = command.ClosedAt,
                    EmployeeId = command.EmployeeId,
                    RoleId = command.RoleId,
                    IsSentToTerminal = command.IsSentToTerminal
                });
                // Success is reported as the text OK, with IsError left at its default.
                return new ProcessMobileRequestCommandResult { Result = "OK" };
            }
            catch (Exception e)
            {
                // Any exception, including one from the operation service, is logged with the
                // request id. It is turned into a result whose Result holds the exception message
                // and whose IsError is true, so the caller never sees it thrown.
                _logger.LogError(e, "Failed to process mobile attendance {id}", command.Id);
                return new ProcessMobileRequestCommandResult { Result = e.Message, IsError = true };
            }
        }
    }
}
