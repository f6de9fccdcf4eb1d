/*
 * Pairs an access module with a mode; both must be set when created.
 */
using System.Diagnostics.CodeAnalysis;

namespace Biometric.Application.Core.Biometric.Authorization;

public record AccessRequestSource
{
    /// <summary>
    /// Fields count in record equality.
    /// </summary>
    public required AccessModule Module;
    public required AccessMode AccessMode;
}
