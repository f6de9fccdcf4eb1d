/*
 * Carries the data to change the close time of one attendance of one employee; a null time is
 * allowed.
 */
using MediatR;
using System;

namespace Biometric.Application.Requests.Attendances.Command.EditAttendanceCloseTime
{
    public class EditAttendanceCloseTimeCommand : IRequest
    {
        public int EmployeeInternalId { get; set; }
        public int AttendanceInternalId { get; set; }
        public DateTimeOffset? CloseTime { get; set; }
    }
}
