/*
 * Inserts or updates a fingerprint record through one database context that is created in the
 * constructor and kept for the repository's whole lifetime, so entities loaded by one Save call
 * stay tracked for later calls.
 */
using System.Linq;
using Biometric.Core.Interfaces.Repositories;
using Biometric.Core.Models;
using Microsoft.EntityFrameworkCore;

namespace Biometric.Infrastructure.Sqlite.Repositories;

/// <summary>
///     Репозиторий для отпечатков пальцев.
/// </summary>
public class FingerprintRepository : IFingerprintRepository
{
    private readonly ApplicationContext _context;

    public FingerprintRepository(IDbContextFactory<ApplicationContext> contextFactory)
    {
        _context = contextFactory.CreateDbContext();
    }

    /// <inheritdoc />
    public void Save(Fingerprint fingerprint)
    {
        // A match needs both equal fingerprint data and the same employee external id, so
        // identical data stored under a different employee becomes a new row.
        Fingerprint? existingFingerprint = _context.Fingerprints
            .FirstOrDefault(f => f.FingerprintData == fingerprint.FingerprintData
                                 && f.EmployeeExternalId == fingerprint.EmployeeExternalId);
        if (existingFingerprint == null)
        {
            _context.Fingerprints.Add(fingerprint);
        }
        else
        {
            existingFingerprint.Number = fingerprint.Number;
            existingFingerprint.IsDeleted = fingerprint.IsDeleted;
            existingFingerprint.IsSyncedToServer = fingerprint.IsSyncedToServer;
            existingFingerprint.Id = fingerprint.Id;
            existingFingerprint.EmployeeExternalId = fingerprint.EmployeeExternalId;
            existingFingerprint.EmployeeInternalId = fingerprint.EmployeeInternalId;
        }

        // One call persists either the added entity or the fields changed on the tracked match.
        _context.SaveChanges();
    }
}
