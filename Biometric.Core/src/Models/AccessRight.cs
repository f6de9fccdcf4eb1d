/*
 * Access right record; Employee.HasRight matches the requested code against Mode.
 */
namespace Biometric.Core.Models;

public sealed class AccessRight
{
    public required int Id { get; set; }
    public required string Mode { get; set; }
    public required string Description { get; set; }
}
