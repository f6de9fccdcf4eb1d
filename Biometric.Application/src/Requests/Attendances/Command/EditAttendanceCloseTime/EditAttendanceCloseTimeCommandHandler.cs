/*
 * Handles EditAttendanceCloseTimeCommand by stamping the attendance with who edited it and when.
 * It then closes the attendance at the requested time as a manual close through
 * AttendanceOperationService.
 */
using Biometric.Application.Services;
using Biometric.Core.Enums;
using Biometric.Core.Interfaces.Repositories;
using MediatR;
using System.Threading;
using System.Threading.Tasks;

namespace Biometric.Application.Requests.Attendances.Command.EditAttendanceCloseTime
{
    /// <summary>
    /// Closes the attendance at the time the operator gave, replacing a close already set.
    /// </summary>
    public class EditAttendanceCloseTimeCommandHandler : IRequestHandler<EditAttendanceCloseTimeCommand>
    {
        private readonly IAttendanceRepository _attendanceRepository;
        private readonly AttendanceOperationService _attendanceOperationService;

        public EditAttendanceCloseTimeCommandHandler(IAttendanceRepository attendanceRepository, AttendanceOperationService attendanceOperationService)
        {
            _attendanceRepository = attendanceRepository;
            _attendanceOperationService = attendanceOperationService;
        }

        public Task Handle(EditAttendanceCloseTimeCommand request, CancellationToken cancellationToken)
        {
            // The attendance is looked up by internal id, and the edit stamps go onto it before
            // Close, so Close receives it already marked.
            var attendance = _attendanceRepository.GetAttendanceByInternalId(request.AttendanceInternalId)!;
            attendance.EditEmployee = request.EmployeeInternalId;
            attendance.EditTime = DateTimeOffset.Now;
            _attendanceOperationService.Close(attendance, request.CloseTime, AttendanceCloseContext.Manual);
            // All the work is synchronous, so a completed task is returned and any exception is
            // thrown straight to the caller.
            return Task.CompletedTask;
        }
    }
}
