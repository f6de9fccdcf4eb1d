/*
 * Contract for time-control attendance. Opening and closing return a nullable Attendance
 * synchronously, while mobile attendance requests are handled asynchronously with no result.
 */
using Biometric.Core.Models;
using Biometric.Core.Models.Attendances;

namespace Biometric.Core.Interfaces.TimeControl
{
    public interface IAttendanceOperationService
    {
        Attendance? OpenAttendance(OpenAttendanceRequest request);
        Attendance? CloseAttendance(CloseAttendanceRequest request);
        Task ProcessMobileAttendance(MobileAttendanceRequset requset);
    }
}
