/*
 * Groups a Controller with a license module identifier; neither property is required, so both may
 * stay null.
 */
using Biometric.Application.Core.Entity.Models;

namespace Biometric.Application.Core.DTOs;

public sealed class ControllerLicenseBundleDto
{
    public Controller Controller { get; set; }

    public string LicenseModuleId { get; set; }
}
