namespace Biometric.Application.Core.Biometric.Models;

/// <summary>
/// Result of a device command. Both members are required at construction.
/// </summary>
public class CommandResult
{
    /// <summary>
    /// Incidates whether the executed command was successful or not.
    /// </summary>
    public required bool IsSuccessful { get; set; }

    /// <summary>
    /// Command information, such as an error massage.
    /// </summary>
    public required string Message { get; set; }

}
