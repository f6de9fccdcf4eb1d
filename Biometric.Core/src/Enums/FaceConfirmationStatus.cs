/*
 * Face review states numbered from 1, so zero matches none of them.
 */
namespace Biometric.Core.Enums;

public enum FaceConfirmationStatus
{
    NotProccessed = 1,
    Proccessing = 2,
    NotAccepted = 3,
    Accepted = 4,
}
