/*
 * Turns every attendance in the repository into an AttendanceView and returns the views as a
 * read-only list. Any exception is logged rather than thrown, so callers always get a list,
 * possibly empty or partial.
 */
using Biometric.Core.Interfaces.Repositories;
using MediatR;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Biometric.Application.Requests.Attendances.Request.GetAttendanceList
{
    public class GetAttendanceListRequestHandler : IRequestHandler<GetAttendanceListRequest, IReadOnlyList<AttendanceView>>
    {
        private readonly ILogger<GetAttendanceListRequestHandler> _logger;
        private readonly IAttendanceRepository _attendanceRepository;

        public GetAttendanceListRequestHandler(
            ILogger<GetAttendanceListRequestHandler> logger,
            IAttendanceRepository attendanceRepository)
        {
            _logger = logger;
            _attendanceRepository = attendanceRepository;
        }

        public async Task<IReadOnlyList<AttendanceView>> Handle(GetAttendanceListRequest request, CancellationToken cancellationToken)
        {
            // Collected before the try block so that views built before a failure are still
            // returned.
            var result = new List<AttendanceView>();

            try
            {
                var attendances = _attendanceRepository.GetAllAttendances();

                foreach (var attendance in attendances)
                {
                    var attendanceView = new AttendanceView()
                    {
                        InternalId = attendance.InternalId,
                        EmployeeInternalId = attendance.Employee.InternalId,
                        EmoloyeeeName = attendance.Employee?.Name,
                        RoleName = attendance.Role?.Name,
                        OpenTime = attendance.OpenTime,
                        CloseTime = attendance.CloseTime,
                        IsEmployeeDeleted = attendance.Employee.IsDeleted
                    };

                    result.Add(attendanceView);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Unknown error occured:");
            }

            // Wrapped read-only so callers cannot add to or remove from the result.
            return result.AsReadOnly();
        }
    }
}
