/*
 * Contract for License records: lookup by id, which may yield null, or by module id, plus listing
 * and saving.
 */
using Biometric.Core.Enums;
using Biometric.Core.Models;

namespace Biometric.Core.Interfaces.Repositories;

public interface ILicenseRepository
{
    License? GetLicenseById(int licenseId);
    License GetLicenseByModuleId(LicenseModuleId moduleId);
    IReadOnlyList<License> GetAllLicenses();
    void Save(License license);
}
