/*
 * License module identifiers, each given an explicit, non-sequential numeric value.
 */
namespace Biometric.Application.Core.Entity.Models
{
    public enum LicenseModuleId
    {
        DrasaVanServer = 36029602,

        DrasaVanDevice = 36029701,

        DrasaVanFace = 36050118,
    }
}
