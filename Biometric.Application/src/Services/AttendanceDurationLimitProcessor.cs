/*
 * Goes through every stored attendance that has no close time and hands each one to
 * AttendanceOperationService for an automatic close.
 */
using Biometric.Core.Enums;
using Biometric.Core.Interfaces;
using Biometric.Core.Interfaces.Repositories;

namespace Biometric.Application.Services
{
    /// <summary>
    /// Closes the open attendances that the close policies say are over.
    /// </summary>
    public class AttendanceDurationLimitProcessor : IAttendanceDurationLimitProcessor
    {
        private readonly IAttendanceRepository _attendanceRepository;
        private readonly AttendanceOperationService _attendanceOperationService;

        public AttendanceDurationLimitProcessor(IAttendanceRepository attendanceRepository, AttendanceOperationService attendanceOperationService)
        {
            _attendanceRepository = attendanceRepository;
            _attendanceOperationService = attendanceOperationService;
        }

        public Task VerifyAndCloseAttendancesAsync()
        {
            // No duration is checked here; every open attendance is passed on, with null as the
            // second argument and the Automatic context.
            foreach (var attendance in _attendanceRepository.GetAllAttendances().Where(a => a.CloseTime is null))
                _attendanceOperationService.Close(attendance, null, AttendanceCloseContext.Automatic);
            // All the work runs synchronously before the completed task is returned.
            return Task.CompletedTask;
        }
    }
}
