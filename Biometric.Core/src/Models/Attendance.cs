/*
 * Attendance record with a local InternalId and an external Id, linked to its employee and
 * optional role, with open, close, edit, deletion and sync state.
 */
using Biometric.Core.Enums;

namespace Biometric.Core.Models;

public class Attendance
{
    public int InternalId { get; set; }

    public int Id { get; set; }

    public Employee Employee { get; set; } = null!;

    public Role? Role { get; set; }

    public DateTimeOffset OpenTime { get; set; }

    public DateTimeOffset? CloseTime { get; set; }

    public DateTimeOffset? CreateTime { get; set; }

    public DateTimeOffset? EditTime { get; set; }

    public int? EditEmployee { get; set; }

    public bool IsPushedToAcs { get; set; }

    public bool IsDeleted { get; set; }

    public AttendanceCloseReason CloseReason { get; set; }

    public Guid? MobileId { get; set; }

    public Guid? Pmid { get; set; }

    /// <summary>
    /// A null CloseTime prints as nothing after "to"; the employee part uses Employee's own format
    /// of name and external id.
    /// </summary>
    public override string ToString()
    {
        return $"({InternalId} : {Id}) of employee {Employee}, from {OpenTime} to {CloseTime}";
    }
}
