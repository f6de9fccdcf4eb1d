/*
 * A face image awaiting confirmation for an employee, tracked by FaceConfirmationStatus;
 * FaceInternalId is nullable, unlike EmployeeInternalId.
 */
using Biometric.Core.Enums;

namespace Biometric.Core.Models;

public class UnconfirmedFace
{
    public int Id { get; set; }
    public string? FaceImg { get; set; }
    public FaceConfirmationStatus Status { get; set; }
    public bool IsDeleted { get; set; }
    public int EmployeeInternalId { get; set; }
    public int? FaceInternalId { get; set; }
    public bool IsSyncedToServer { get; set; }

    public override string ToString()
    {
        // A null FaceInternalId prints as empty, for example: FaceId: , Status: Accepted.
        return $"Id: {Id}, EmployeeId: {EmployeeInternalId}, FaceId: {FaceInternalId}, Status: {Status}";
    }
}
