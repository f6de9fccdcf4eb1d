/*
 * Employee record with roles, attendances and biometric data; the constructor starts all four
 * lists empty so callers can add items without null checks.
 */
using Biometric.Core.Enums;

namespace Biometric.Core.Models;

public class Employee
{
    public int InternalId { get; set; }

    public int ExternalId { get; set; }

    public string Card { get; set; } = null!;

    public string? Pincode { get; set; }

    public string? Name { get; set; }

    public bool IsDeleted { get; set; }

    public int? BaseRole { get; set; }

    public List<Role> Roles { get; set; } = null!;

    public List<Attendance> Attendances { get; set; } = null!;

    public List<Face> Faces { get; set; } = null!;

    public List<Fingerprint> Fingerprints { get; set; } = null!;

    public Guid? Uuid { get; set; }

    public Guid? DefaultPmid { get; set; }

    public Employee()
    {
        Roles = new List<Role>();
        Attendances = new List<Attendance>();
        Faces = new List<Face>();
        Fingerprints = new List<Fingerprint>();
    }

    /// <summary>
    /// True when any role carries an access right whose Mode equals the code exactly
    /// (case-sensitive). Roles with null AccessRights are skipped, and an employee with no roles
    /// has no rights.
    /// </summary>
    public bool HasRight(string right)
    {
        return Roles.Any(r => r.AccessRights != null && r.AccessRights.Any(ar => ar.Mode == right));
    }

    public override string ToString() => $"{Name} ({ExternalId})";
}
