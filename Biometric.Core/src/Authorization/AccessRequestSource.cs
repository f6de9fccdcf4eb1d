/*
 * Record pairing a module with a mode; initializers must set both.
 */
using System.Diagnostics.CodeAnalysis;

namespace Biometric.Core.Authorization;

public record AccessRequestSource
{
    public required AccessModule Module;
    public required AccessMode AccessMode;
};
