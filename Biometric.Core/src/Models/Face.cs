/*
 * Face template record holding model data plus an optional image and hash, keyed by both local and
 * external ids for itself and its employee, with a server sync flag.
 */
namespace Biometric.Core.Models;

public class Face
{
    public int InternalId { get; set; }

    public int Id { get; set; }

    public string? FaceModelData { get; set; }

    public int EmployeeExternalId { get; set; }

    public string? FaceImg { get; set; }

    public bool IsDeleted { get; set; }

    public int EmployeeInternalId { get; set; }

    public DateTimeOffset? Created { get; set; }

    public bool IsSyncedToServer { get; set; }

    public string? ImageHashCode { get; set; }
    
    public override string ToString()
    {
        return $"Face {InternalId} ({Id}) of employee {EmployeeInternalId} ({EmployeeExternalId})";
    }
}
