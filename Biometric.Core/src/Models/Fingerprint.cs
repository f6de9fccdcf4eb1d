/*
 * Fingerprint template record with a Number, linked to its employee by internal and external id,
 * plus deletion and server sync flags.
 */
namespace Biometric.Core.Models;

public class Fingerprint
{
    public int InternalId { get; set; }

    public int Id { get; set; }

    public int Number { get; set; }

    public string? FingerprintData { get; set; }

    public int EmployeeExternalId { get; set; }

    public bool IsDeleted { get; set; }

    public int EmployeeInternalId { get; set; }

    public bool IsSyncedToServer { get; set; }

    public override string ToString() => $"{InternalId} ({Id})";
}
