/*
 * Flat read model of one attendance, combining its times with employee and role details for
 * display. Open time is always set, while close time stays null for an attendance that is still
 * open.
 */
using MediatR;
using System;

namespace Biometric.Application.Requests.Attendances.Request
{
    public class AttendanceView
    {
        public int InternalId { get; set; }
        public int EmployeeInternalId { get; set; }
        public string? EmoloyeeeName { get; set; }
        public string? RoleName { get; set; }
        public DateTimeOffset OpenTime { get; set; }
        public DateTimeOffset? CloseTime { get; set; }
        public bool IsEmployeeDeleted { get; set; }
    }
}
