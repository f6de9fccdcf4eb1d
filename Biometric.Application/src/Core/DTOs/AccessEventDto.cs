/*
 * Holds an access decision; callers must set both the flag and the message when creating one.
 */
namespace Biometric.Application.Core.Dtos;

public sealed class AccessEventDto
{
    public required bool IsAccessAllowed { get; set; }
    public required string Message { get; set; }
}
