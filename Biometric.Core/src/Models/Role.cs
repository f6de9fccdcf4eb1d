/*
 * A role with an optional name, access rights and Uuid; MaxAttendanceDuration is a plain int, 0
 * unless assigned.
 */
namespace Biometric.Core.Models;

public class Role
{
    public int Id { get; set; }
    public string? Name { get; set; }
    public List<AccessRight>? AccessRights { get; set; }
    public int MaxAttendanceDuration { get; set; }
    public Guid? Uuid { get; set; }
}
