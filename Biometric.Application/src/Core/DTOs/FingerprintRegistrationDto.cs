/*
 * Holds a fingerprint template string together with its image as an in-memory stream.
 */
using System.IO;

namespace Biometric.Application.Core.DTOs;

public sealed class FingerprintRegistrationDto
{
    public string Template { get; set; }
    public MemoryStream ImageStream { get; set; }
}
