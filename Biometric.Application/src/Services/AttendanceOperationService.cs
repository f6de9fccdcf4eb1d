using Biometric.Application.Interfaces;
using Biometric.Core.Enums;
using Biometric.Core.Interfaces;
using Biometric.Core.Interfaces.Repositories;
using Biometric.Core.Interfaces.TimeControl;
using Biometric.Core.Models;
using Biometric.Core.Models.Attendances;
using Microsoft.Extensions.Logging;

namespace Biometric.Application.Services
{
    /// <summary>
    /// Opens attendances and closes them as the close decision service decides; each one stored is
    /// pushed to the Biometric server.
    /// </summary>
    public class AttendanceOperationService : IAttendanceOperationService
    {
        private readonly ILogger<AttendanceOperationService> _logger;
        private readonly IAttendanceRepository _attendanceRepository;
        private readonly IEmployeeRepository _employeeRepository;
        private readonly IAttendanceCloseDecisionService _decisionService;
        private readonly IAttendanceUpdateService _attendanceUpdateService;

        public AttendanceOperationService(ILogger<AttendanceOperationService> logger, IAttendanceRepository attendanceRepository,
            IEmployeeRepository employeeRepository, IAttendanceCloseDecisionService decisionService, IAttendanceUpdateService attendanceUpdateService)
        {
            _logger = logger;
            _attendanceRepository = attendanceRepository;
            _employeeRepository = employeeRepository;
            _decisionService = decisionService;
            _attendanceUpdateService = attendanceUpdateService;
        }

        public Attendance? OpenAttendance(OpenAttendanceRequest request)
            => Open(request.Employee, request.EventTime, request.Employee.Roles.FirstOrDefault(r => r.Id == request.Employee.BaseRole), null, null);

        public Attendance? CloseAttendance(CloseAttendanceRequest request)
            => Close(request.AttendanceToClose, request.EventTime, AttendanceCloseContext.Controller);

        /// <summary>
        /// The mobile attendance is found by its own id, and opened first when this terminal does not
        /// hold it yet; a close time closes it.
        /// </summary>
        public async Task ProcessMobileAttendance(MobileAttendanceRequset requset)
        {
            var employee = await _employeeRepository.GetEmployeeByUuid(requset.EmployeeId);
            var attendance = _attendanceRepository.GetAttendanceByMobileId(requset.Id)
                ?? Open(employee!, requset.OpenedAt, employee!.Roles.FirstOrDefault(r => r.Uuid == requset.RoleId), requset.Id, requset.Pmid);
            if (requset.ClosedAt is not null)
                Close(attendance, requset.ClosedAt, AttendanceCloseContext.Mobile);
        }

        /// <summary>
        /// Closes the attendance when the decision says so; a close already set stays unless the
        /// decision may override it.
        /// </summary>
        public Attendance? Close(Attendance attendance, DateTimeOffset? closeTime, AttendanceCloseContext context)
        {
            var decision = _decisionService.MakeDecision(attendance, closeTime, context);
            if (!decision.ShouldClose || attendance.CloseTime is not null && !decision.CanOverrideExistingClose)
                return null;

            attendance.CloseTime = decision.CloseTime;
            attendance.CloseReason = decision.Reason ?? AttendanceCloseReason.Unknown;
            attendance.IsPushedToAcs = false;
            _attendanceRepository.UpdateAttendance(attendance);
            _logger.LogInformation("Attendance {attendance} closed: {reason}", attendance, attendance.CloseReason);
            Push(attendance);
            return attendance;
        }

        private Attendance Open(Employee employee, DateTimeOffset openTime, Role? role, Guid? mobileId, Guid? pmid)
        {
            var attendance = new Attendance
            {
                Employee = employee,
                Role = role,
                OpenTime = openTime,
                CreateTime = DateTimeOffset.Now,
                MobileId = mobileId,
                Pmid = pmid
            };
            _attendanceRepository.SaveAttendance(attendance);
            _logger.LogInformation("Attendance {attendance} opened", attendance);
            Push(attendance);
            return attendance;
        }

        /// <summary>
        /// Waits for the push, so that a close that follows patches the record its open posted. It runs
        /// off the caller's context: the callers may be on the window's dispatcher, which the wait blocks.
        /// </summary>
        private void Push(Attendance attendance)
            => Task.Run(() => _attendanceUpdateService.PostOrPatchAttendanceAsync(attendance)).GetAwaiter().GetResult();
    }
}
