/*
 * Reads and writes licence records. Every read also loads the Controllers collection without
 * change tracking, so the returned licences are detached snapshots. Each method opens its own
 * short-lived context from the factory and disposes it on return. Save inserts or updates by Id,
 * then replaces the licence's controller set with controllers already stored in the database.
 */
using System.Collections.Generic;
using System.Linq;
using Biometric.Core.Enums;
using Biometric.Core.Exceptions;
using Biometric.Core.Interfaces.Repositories;
using Biometric.Core.Models;
using Microsoft.EntityFrameworkCore;

namespace Biometric.Infrastructure.Sqlite.Repositories;

/// <summary>
///     Репозиторий для управления информацией о лицензиях.
///     Обеспечивает операции чтения и записи, специфичные для SQLite.
/// </summary>
public class LicenseRepository(IDbContextFactory<ApplicationContext> contextFactory) : ILicenseRepository
{
    private readonly IDbContextFactory<ApplicationContext> _contextFactory = contextFactory;

    /// <inheritdoc />
    public License GetLicenseById(int licenseId)
    {
        using ApplicationContext context = _contextFactory.CreateDbContext();
        // A missing Id raises NotFoundException instead of returning null.
        return context.Licenses.AsNoTracking().Include(l => l.Controllers).FirstOrDefault(l => l.Id == licenseId)
            ?? throw new NotFoundException(nameof(License), licenseId);
    }

    /// <inheritdoc />
    public License GetLicenseByModuleId(LicenseModuleId moduleId)
    {
        using ApplicationContext context = _contextFactory.CreateDbContext();
        return context.Licenses.AsNoTracking().Include(l => l.Controllers).FirstOrDefault(l => l.LicenseCode == moduleId)
            ?? throw new NotFoundException(nameof(License), moduleId);
    }

    /// <inheritdoc />
    public IReadOnlyList<License> GetAllLicenses()
    {
        using ApplicationContext context = _contextFactory.CreateDbContext();
        return context.Licenses.AsNoTracking().Include(l => l.Controllers).ToList().AsReadOnly();
    }

    /// <inheritdoc />
    public void Save(License license)
    {
        using ApplicationContext context = _contextFactory.CreateDbContext();
        // The lookup is by Id only, and an existing row's LicenseCode is left unchanged because
        // only Total and Used are copied.
        License? existingLicense = context.Licenses.FirstOrDefault(l => l.Id == license.Id);
        if (existingLicense == null)
        {
            // A new entity is built instead of adding the argument, so the caller's Controller
            // objects are not inserted as new rows.
            existingLicense = new License
            {
                Id = license.Id,
                LicenseCode = license.LicenseCode,
                Total = license.Total,
                Used = license.Used,
                Controllers = new List<Controller>()
            };
            context.Licenses.Add(existingLicense);
        }
        else
        {
            existingLicense.Total = license.Total;
            existingLicense.Used = license.Used;
        }

        // Controllers are matched by ExternalId, and ids with no stored controller are dropped.
        // The result replaces the previous links: a licence passed with ExternalIds 3 and 9, where
        // only 3 exists, ends up linked to 3 alone.
        IEnumerable<int> controllerIds = license.Controllers.Select(c => c.ExternalId);
        existingLicense.Controllers =
            context.Controllers.Where(c => controllerIds.Contains(c.ExternalId)).ToList();

        context.SaveChanges();
    }
}
