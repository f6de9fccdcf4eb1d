/*
 * Loads one attendance by id from the repository and copies it into an AttendanceView. The method
 * has no await, so it runs synchronously and finishes before returning its task.
 */
using Biometric.Core.Interfaces.Repositories;
using MediatR;
using System.Threading;
using System.Threading.Tasks;

namespace Biometric.Application.Requests.Attendances.Request.GetAttendance
{
    public class GetAttendanceRequestHandler : IRequestHandler<GetAttendanceRequest, AttendanceView>
    {
        private readonly IAttendanceRepository _attendanceRepository;

        public GetAttendanceRequestHandler(IAttendanceRepository attendanceRepository)
        {
            _attendanceRepository = attendanceRepository;
        }

        public async Task<AttendanceView> Handle(GetAttendanceRequest request, CancellationToken cancellationToken)
        {
            var attendance = _attendanceRepository.GetAttendanceByInternalId(request.AttendanceInternalId);

            // A missing role and a null employee name both become empty strings, so callers never
            // see null in those two text fields here.
            var attendanceView = new AttendanceView()
            {
                InternalId = attendance.InternalId,
                EmployeeInternalId = attendance.Employee.InternalId,
                EmoloyeeeName = attendance.Employee.Name ?? string.Empty,
                RoleName = attendance.Role?.Name ?? string.Empty,
                OpenTime = attendance.OpenTime,
                CloseTime = attendance.CloseTime,
                IsEmployeeDeleted = attendance.Employee.IsDeleted
            };

            return attendanceView;
        }
    }
}
