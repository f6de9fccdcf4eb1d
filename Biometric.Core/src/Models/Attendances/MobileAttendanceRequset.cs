/*
 * Mobile POS attendance data keyed by Guids. OpenedAt is always present, while ClosedAt is
 * nullable, so a session with no close time can be described.
 */
namespace Biometric.Core.Models.Attendances
{
    public class MobileAttendanceRequset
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
}
