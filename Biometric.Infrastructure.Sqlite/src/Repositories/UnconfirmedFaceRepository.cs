/*
 * Reads and writes face records awaiting confirmation. Each call opens its own context from the
 * factory. Reads are untracked and throw `NotFoundException` carrying the searched key when
 * nothing matches. `Save` upserts by `Id`, adding the caller's object when no row has that `Id`
 * and otherwise copying a fixed set of fields onto the stored row.
 */
using Biometric.Core.Exceptions;
using Biometric.Core.Interfaces.Repositories;
using Biometric.Core.Models;
using Microsoft.EntityFrameworkCore;

namespace Biometric.Infrastructure.Sqlite.Repositories;

public class UnconfirmedFaceRepository : IUnconfirmedFaceRepository
{
    private readonly IDbContextFactory<ApplicationContext> _contextFactory;
    public UnconfirmedFaceRepository(IDbContextFactory<ApplicationContext> contextFactory)
    {
        _contextFactory = contextFactory;
    }

    public IReadOnlyList<UnconfirmedFace> GetAll()
    {
        var context = _contextFactory.CreateDbContext();
        return context.UnconfirmedFaces.AsNoTracking().ToList().AsReadOnly();
    }

    public UnconfirmedFace GetByEmployeeId(int employeeId)
    {
        var context = _contextFactory.CreateDbContext();
        // This matches on `EmployeeInternalId`, not `Id`. If an employee has several faces, the
        // first row the query yields is returned, with no ordering applied.
        var face = context.UnconfirmedFaces.AsNoTracking()
            .FirstOrDefault(f => f.EmployeeInternalId == employeeId);
        if (face == null)
            throw new NotFoundException(nameof(UnconfirmedFace), employeeId);
        return face;
    }

    public UnconfirmedFace GetById(int id)
    {
        var context = _contextFactory.CreateDbContext();
        var face = context.UnconfirmedFaces.AsNoTracking()
           .FirstOrDefault(f => f.Id == id);
        if (face == null)
            throw new NotFoundException(nameof(UnconfirmedFace), id);
        return face;
    }

    public void Save(UnconfirmedFace unconfirmedFace)
    {
        var context = _contextFactory.CreateDbContext();
        // This is a tracked lookup, so the copied fields below are saved as updates.
        var existingFace = context.UnconfirmedFaces.FirstOrDefault(f => f.Id == unconfirmedFace.Id);
        if (existingFace == null)
        { context.UnconfirmedFaces.Add(unconfirmedFace); }
        else
        {
            // Only these six fields are overwritten. The stored `Id` is kept, and any other fields
            // on the incoming object are ignored.
            existingFace.IsDeleted = unconfirmedFace.IsDeleted;
            existingFace.Status = unconfirmedFace.Status;
            existingFace.EmployeeInternalId = unconfirmedFace.EmployeeInternalId;
            existingFace.FaceInternalId = unconfirmedFace.FaceInternalId;
            existingFace.FaceImg = unconfirmedFace.FaceImg;
            existingFace.IsSyncedToServer = unconfirmedFace.IsSyncedToServer;
        }
        context.SaveChanges();
    }
}
