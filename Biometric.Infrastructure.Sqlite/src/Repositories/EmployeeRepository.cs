/*
 * Persists and reads employees and their biometric records (fingerprints, faces and unconfirmed
 * faces) through Entity Framework Core. Every method creates its own short-lived context from the
 * injected factory and disposes it on return, so no tracked state carries over between calls. Most
 * reads use AsNoTracking, so the entities they return are detached. The save methods find the
 * owning employee by external id first and fall back to internal id. They then either insert the
 * incoming record or copy its fields onto the stored one before saving. The batch readers are
 * async streams that page with Skip and Take over a fixed order, stop at the first empty page, and
 * keep one context open for the whole enumeration.
 */
using System.Linq.Expressions;
using Biometric.Core.Enums;
using Biometric.Core.Exceptions;
using Biometric.Core.Interfaces.Repositories;
using Biometric.Core.Models;
using Microsoft.EntityFrameworkCore;

namespace Biometric.Infrastructure.Sqlite.Repositories;

public class EmployeeRepository : IEmployeeRepository
{
    /// <summary>
    /// This is the only instance state. Each call creates and disposes its own context from it, so
    /// calls never share a context or its change tracker.
    /// </summary>
    private readonly IDbContextFactory<ApplicationContext> _contextFactory;

    public EmployeeRepository(IDbContextFactory<ApplicationContext> contextFactory)
    {
        _contextFactory = contextFactory;
    }

    /// <summary>
    /// Upserts one fingerprint under its employee. The external id takes precedence: when both ids
    /// are set, only ExternalId is used and the internal id is ignored even if it points to another
    /// employee. Throws ArgumentException when both ids are zero and NotFoundException when no
    /// employee matches.
    /// </summary>
    public async Task SaveFingerprintByEmployee(Fingerprint fingerprint)
    {
        using var context = _contextFactory.CreateDbContext();
        Employee? employee;

        // By external id
        if (fingerprint.EmployeeExternalId != 0)
            employee = context.Employees
                .Include(e => e.Fingerprints)
                .FirstOrDefault(e => e.ExternalId == fingerprint.EmployeeExternalId);
        // By internal id
        else if (fingerprint.EmployeeInternalId != 0)
            employee = context.Employees
                .Include(e => e.Fingerprints)
                .FirstOrDefault(e => e.InternalId == fingerprint.EmployeeInternalId);
        else
        {
            throw new ArgumentException("Fingerprint must have EmployeeInternalId or EmployeeExternalId");
        }

        if (employee is null)
        {
            throw new NotFoundException("Employee",
                $"fingerprint.EmployeeExternalId: {fingerprint.EmployeeExternalId} or fingerprint.EmployeeInternalId: {fingerprint.EmployeeInternalId}");
        }

        // A stored fingerprint counts as the same one when its data equals the incoming data and
        // its EmployeeExternalId equals that of the employee loaded above; otherwise a new row is
        // added.
        var existingFingerprint = employee.Fingerprints
            .FirstOrDefault(f => f.FingerprintData == fingerprint.FingerprintData
                                 && f.EmployeeExternalId == employee.ExternalId);

        if (existingFingerprint is null)
        {
            // Если фингерпринт ещё не подпривязан к сотруднику
            fingerprint.EmployeeInternalId = employee.InternalId;
            // Both foreign ids are overwritten from the loaded employee, so a caller that supplied
            // only one id gets the other filled in on the saved row.
            fingerprint.EmployeeExternalId = employee.ExternalId;
            context.Fingerprints.Add(fingerprint);
        }
        else
        {
            // The update path copies the incoming fields onto the tracked row, including its
            // server Id. FingerprintData is the match key and stays as stored.
            existingFingerprint.Number = fingerprint.Number;
            existingFingerprint.IsDeleted = fingerprint.IsDeleted;
            existingFingerprint.IsSyncedToServer = fingerprint.IsSyncedToServer;
            existingFingerprint.Id = fingerprint.Id;
            existingFingerprint.EmployeeInternalId = employee.InternalId;
            existingFingerprint.EmployeeExternalId = employee.ExternalId;
        }

        await context.SaveChangesAsync();
    }

    /// <summary>
    /// Upserts one face under its employee, resolving the employee the same way as
    /// SaveFingerprintByEmployee. FaceImg must be non-empty, and that is checked before any query
    /// runs.
    /// </summary>
    public async Task SaveFaceByEmployee(Face face)
    {
        using var context = _contextFactory.CreateDbContext();

        if (string.IsNullOrEmpty(face.FaceImg))
        {
            throw new ArgumentException("FaceModelData must be not null or empty");
        }

        Employee? employee;

        // By external id
        if (face.EmployeeExternalId != 0)
            employee = context.Employees
                .Include(e => e.Faces)
                .FirstOrDefault(e => e.ExternalId == face.EmployeeExternalId);
        // By internal id
        else if (face.EmployeeInternalId != 0)
            employee = context.Employees
                .Include(e => e.Faces)
                .FirstOrDefault(e => e.InternalId == face.EmployeeInternalId);
        else
        {
            throw new ArgumentException("Face must have EmployeeInternalId or EmployeeExternalId");
        }


        if (employee is null)
        {
            throw new NotFoundException("Employee",
                $"face.EmployeeExternalId: {face.EmployeeExternalId} or face.EmployeeInternalId: {face.EmployeeInternalId}");
        }

        // The existing face is sought only among this employee's faces, by the first key that is
        // set, in the order InternalId, Id, ImageHashCode. For example, a face with InternalId 0
        // and Id 42 is matched by Id alone and its hash is never compared. A face with none of
        // these keys set is rejected.
        Face? existingFace;
        if (face.InternalId != 0)
        {
            existingFace = employee.Faces.FirstOrDefault(f => f.InternalId == face.InternalId);
        }
        else if (face.Id != 0)
        {
            existingFace = employee.Faces.FirstOrDefault(f => f.Id == face.Id);
        }
        else if (face.ImageHashCode != null)
        {
            existingFace = employee.Faces.FirstOrDefault(f => f.ImageHashCode == face.ImageHashCode);
        }
        else
        {
            throw new ArgumentException("Face must have InternalId or ImageHashCode");
        }

        if (existingFace is null)
        {
            // Если лицо ещё не подпривязано к сотруднику
            face.EmployeeInternalId = employee.InternalId;
            face.EmployeeExternalId = employee.ExternalId;
            // A face that arrives without Created gets the local current time.
            // GetLastWritedFaceAsync later relies on Created to pick the newest face.
            face.Created = face.Created ?? DateTimeOffset.Now;
            context.Faces.Add(face);
        }
        else
        {
            // Обновляем
            existingFace.Id = face.Id != 0 ? face.Id : existingFace.Id;
            // Apart from Id above and Created below, which keep their stored values when the
            // incoming ones are 0 or null, every field is overwritten with the incoming value.
            existingFace.IsDeleted = face.IsDeleted;
            existingFace.FaceImg = face.FaceImg;
            existingFace.FaceModelData = face.FaceModelData;
            existingFace.EmployeeInternalId = employee.InternalId;
            existingFace.EmployeeExternalId = employee.ExternalId;
            existingFace.Created = face.Created == null ? existingFace.Created : face.Created;
            existingFace.IsSyncedToServer = face.IsSyncedToServer;
            existingFace.ImageHashCode = face.ImageHashCode;
        }

        await context.SaveChangesAsync();
        // Detaches every entity the context tracked, including the incoming face, after the save
        // has committed.
        context.ChangeTracker.Clear();
    }

    /// <summary>
    /// Loads one untracked employee with roles and their access rights. Deleted employees are
    /// returned too, because IsDeleted is not filtered. With isThrowOnNotFound false, a missing
    /// employee yields null despite the non-nullable return type.
    /// </summary>
    public Employee GetEmployeeByExternalId(int externalId, bool isThrowOnNotFound)
    {
        using var context = _contextFactory.CreateDbContext();

        var employee = context.Employees
            .Include(e => e.Roles)
            .ThenInclude(r => r.AccessRights)
            .AsNoTracking().FirstOrDefault(e => e.ExternalId == externalId);

        if (isThrowOnNotFound && employee == null)
            throw new NotFoundException("Employee", externalId);

        return employee;
    }

    /// <summary>
    /// The fullest single-employee read: it also loads faces, fingerprints and attendances,
    /// including deleted ones, because no child collection is filtered. It throws when the employee
    /// is absent.
    /// </summary>
    public Employee GetEmployeeByInternalId(int internalId)
    {
        using var context = _contextFactory.CreateDbContext();

        var employee = context.Employees
            .Include(e => e.Roles)
            .ThenInclude(r => r.AccessRights)
            .Include(e => e.Faces)
            .Include(e => e.Fingerprints)
            .Include(e => e.Attendances)
            .AsNoTracking().FirstOrDefault(e => e.InternalId == internalId);

        if (employee == null)
            throw new NotFoundException("Employee", internalId);

        return employee;
    }

    /// <summary>
    /// Unlike the id lookups, this skips deleted employees, so a pincode left on a deleted record
    /// does not resolve. If several active employees share a pincode, whichever row the database
    /// returns first wins, because no order is given.
    /// </summary>
    public Employee GetEmployeeByPinCode(string pincode)
    {
        using var context = _contextFactory.CreateDbContext();

        var employee = context.Employees
            .Include(e => e.Roles)
            .ThenInclude(r => r.AccessRights)
            .Where(e => !e.IsDeleted)
            .AsNoTracking().FirstOrDefault(e => e.Pincode == pincode);

        if (employee == null)
            throw new NotFoundException("Employee", pincode);

        return employee;
    }

    /// <summary>
    /// Upserts an employee keyed by ExternalId together with its roles, faces and fingerprints, in
    /// one synchronous save. Scalar fields are copied in both branches. Children are merged rather
    /// than replaced, so stored faces or fingerprints missing from the incoming employee stay
    /// untouched.
    /// </summary>
    public void Save(Employee employee)
    {
        using var context = _contextFactory.CreateDbContext();
        var existingEmployee = context.Employees
            .Include(e => e.Roles)
            .Include(e => e.Faces)
            .Include(e => e.Fingerprints)
            .FirstOrDefault(e => e.ExternalId == employee.ExternalId);

        if (existingEmployee is null)
        {
            // Если сотрудника не существует, создаём нового
            existingEmployee = new Employee()
            {
                ExternalId = employee.ExternalId,
                Card = employee.Card,
                Pincode = employee.Pincode,
                Name = employee.Name,
                IsDeleted = employee.IsDeleted,
                BaseRole = employee.BaseRole,
                Roles = [],
                Faces = [],
                Fingerprints = [],
                DefaultPmid = employee.DefaultPmid,
                Uuid = employee.Uuid
            };
            context.Employees.Add(existingEmployee);
        }
        else
        {
            existingEmployee.Card = employee.Card;
            existingEmployee.Pincode = employee.Pincode;
            existingEmployee.Name = employee.Name;
            existingEmployee.IsDeleted = employee.IsDeleted;
            existingEmployee.BaseRole = employee.BaseRole;
            existingEmployee.DefaultPmid = employee.DefaultPmid;
            existingEmployee.Uuid = employee.Uuid;
        }

        // Обновляем роли с использованием ToHashSet для быстрого поиска
        var roleIds = employee.Roles.Select(r => r.Id).ToHashSet();
        // Roles are replaced wholesale by tracked rows loaded by id, so the incoming role objects
        // are never attached themselves. Ids with no stored role are dropped: incoming ids {1, 2,
        // 9} with only 1 and 2 stored leave two roles.
        existingEmployee.Roles = context.Roles
            .Where(r => roleIds.Contains(r.Id))
            .ToList();

        // Обновляем лица
        foreach (var face in employee.Faces)
        {
            // Faces match on ImageHashCode only. Unlike SaveFaceByEmployee, InternalId and Id are
            // not used here, and Created and IsSyncedToServer of a matched face stay as stored.
            var existingFace = existingEmployee.Faces
                .FirstOrDefault(ef => ef.ImageHashCode == face.ImageHashCode);

            if (existingFace is not null)
            {
                existingFace.FaceModelData = face.FaceModelData;
                existingFace.FaceImg = face.FaceImg;
                existingFace.IsDeleted = face.IsDeleted;
                existingFace.Id = face.Id;
            }
            else
            {
                // An unmatched incoming face is added as it is through the Faces navigation, and
                // EF Core inserts it as a new row linked to this employee.
                existingEmployee.Faces.Add(face);
            }
        }

        // Обновляем отпечатки
        foreach (var fingerprint in employee.Fingerprints)
        {
            // Fingerprints match on FingerprintData, the same key that SaveFingerprintByEmployee
            // uses.
            var existingFingerprint = existingEmployee.Fingerprints
                .FirstOrDefault(ef => ef.FingerprintData == fingerprint.FingerprintData);

            if (existingFingerprint is not null)
            {
                existingFingerprint.Number = fingerprint.Number;
                existingFingerprint.IsDeleted = fingerprint.IsDeleted;
                existingFingerprint.IsSyncedToServer = fingerprint.IsSyncedToServer;
                existingFingerprint.Id = fingerprint.Id;
            }
            else
            {
                existingEmployee.Fingerprints.Add(fingerprint);
            }
        }

        context.SaveChanges();
    }

    /// <summary>
    /// Returns the newest non-deleted face of the employee by Created, or null when there is none.
    /// The matching rows are loaded into memory first. The grouping key is the method parameter, so
    /// every row falls into one group and the result equals ordering the whole list by Created
    /// descending. A null Created sorts last there.
    /// </summary>
    public async Task<Face?> GetLastWritedFaceAsync(int employeeExternalId)
    {
        using var context = await _contextFactory.CreateDbContextAsync();
        var face = context.Faces
            .AsNoTracking()
            .Where(f => f.EmployeeExternalId == employeeExternalId
                        && !f.IsDeleted)
            .ToList()
            .GroupBy(f => employeeExternalId)
            .Select(g => g.OrderByDescending(f => f.Created).First())
            .FirstOrDefault();
        return face;
    }

    public async Task<UnconfirmedFace?> GetLastWritedUnconfirmedFace(int employeeExternalId)
    {
        using var context = await _contextFactory.CreateDbContextAsync();
        // The employee is resolved from the external id because the unconfirmed-face query filters
        // on EmployeeInternalId. An unknown employee returns null rather than throwing.
        var employee = context.Employees.FirstOrDefault(e => e.ExternalId == employeeExternalId);
        if (employee == null)
            return null;
        // Only pending approvals that are not yet linked to a face count, meaning status NotProccessed
        // or Proccessing with FaceInternalId null. The one with the highest Id is returned.
        var face = context.UnconfirmedFaces
            .AsNoTracking()
            .Where(f => f.EmployeeInternalId == employee.InternalId
                        && !f.IsDeleted
                        && f.FaceInternalId == null 
                        && (f.Status == FaceConfirmationStatus.NotProccessed ||f.Status ==  FaceConfirmationStatus.Proccessing)) 
            .ToList()
            .GroupBy(f => f.EmployeeInternalId)
            .Select(g => g.OrderBy(f => f.Id).LastOrDefault())
            .FirstOrDefault();
        return face;
    }

    /// <summary>
    /// Loads all faces of the employee untracked, then applies the compiled filter in memory.
    /// Ordering by IsDeleted puts non-deleted faces (false) first, so when the filter matches both
    /// kinds, a non-deleted face is returned.
    /// </summary>
    public async Task<Face?> GetFaceByEmployeeAsync(int employeeExternalId, Expression<Func<Face, bool>> filter)
    {
        using var context = await _contextFactory.CreateDbContextAsync();
        var faces = context.Faces
            .AsNoTracking()
            .Where(f => f.EmployeeExternalId == employeeExternalId)
            .OrderBy(f => f.IsDeleted)
            .ToList();
        return faces.Where(filter.Compile()).FirstOrDefault();
    }

    /// <summary>
    /// Streams the newest face per employee from the faces matching the filter. Rows are paged by
    /// InternalId and grouped within each page only, so an employee whose faces span two pages
    /// yields one face from each. With batchSize 100, the pass with skip 2 reads rows 200 to 299.
    /// </summary>
    public async IAsyncEnumerable<Face> GetLastWritedFacesAsync(Expression<Func<Face, bool>> filter, int batchSize = 100)
    {
        await using var context = _contextFactory.CreateDbContext();

        var skip = 0;
        bool stop = false;
        while (!stop)
        {
            var batch = (await context.Faces
                    .AsNoTracking()
                    .Where(filter)
                    .OrderBy(f => f.InternalId)
                    .Skip(skip * batchSize)
                    .Take(batchSize)
                    .ToListAsync())
                .GroupBy(f => f.EmployeeInternalId)
                .Select(g => g.OrderByDescending(f => f.Created).First())
                .ToList();
            // Grouping never empties a non-empty page, so the loop ends only when the offset
            // passes the last matching row.
            if (batch.Count == 0)
            {
                stop = true;
                continue;
            }

            foreach (var face in batch)
            {
                yield return face;
            }

            skip++;
        }
    }


    /// <summary>
    /// Yields the non-deleted fingerprints of non-deleted employees as one list per page of
    /// employees, so a list can hold more than batchSize items. A page whose employees have no
    /// active fingerprints is skipped without ending the loop; only an empty employee page stops
    /// it.
    /// </summary>
    public async IAsyncEnumerable<List<Fingerprint>> GetActiveFingerprintsAsync(int batchSize = 100)
    {
        using var context = _contextFactory.CreateDbContext();

        var skip = 0;
        bool stop = false;
        while (!stop)
        {
            var employees = context.Employees
                .AsNoTracking()
                .Include(e => e.Fingerprints)
                .Where(e => !e.IsDeleted)
                .OrderBy(f => f.InternalId)
                .Skip(skip * batchSize)
                .Take(batchSize)
                .ToList();
            if (employees.Count == 0)
            {
                stop = true;
                continue;
            }

            var batchFingerprints = employees
                .SelectMany(e => e.Fingerprints)
                .Where(f => !f.IsDeleted)
                .ToList();
            if (batchFingerprints.Count > 0)
                yield return batchFingerprints;
            skip++;
        }
    }

    /// <summary>
    /// A generic pager for any mapped entity type. It throws InvalidOperationException before any
    /// query when T is not in the model or has no primary key. Only the first key property is used
    /// to order the rows.
    /// </summary>
    public async IAsyncEnumerable<List<T>> GetEntitiesInBatchesAsync<T>(
        Expression<Func<T, bool>> filter,
        int batchSize = 100) where T : class
    {
        await using var context = _contextFactory.CreateDbContext();

        // Получаем первичный ключ через EF Core Metadata
        var primaryKey = context.Model.FindEntityType(typeof(T))?.FindPrimaryKey()?.Properties.FirstOrDefault()?.Name;

        if (primaryKey == null)
            throw new InvalidOperationException($"Primary key not found for {typeof(T).Name}");

        var skip = 0;
        bool stop = false;
        while (!stop)
        {
            var entitiesBatch = await context
                .Set<T>()
                .AsNoTracking()
                .Where(filter)
                .OrderBy(e => EF.Property<object>(e, primaryKey)) // Динамическая сортировка по первичному ключу
                .Skip(skip * batchSize)
                .Take(batchSize)
                .ToListAsync();
            if (entitiesBatch.Count == 0)
            {
                stop = true;
                continue;
            }

            yield return entitiesBatch;
            skip++;
        }
    }

    /// <summary>
    /// Uses the same paging over employees with roles, faces and fingerprints loaded. The filter
    /// runs in the database and applies to employees only, so deleted faces and fingerprints are
    /// included.
    /// </summary>
    public async IAsyncEnumerable<List<Employee>> GetEmployeesWithFullDataAsync(
        Expression<Func<Employee, bool>> filter, int batchSize = 100)
    {
        using var context = await _contextFactory.CreateDbContextAsync();

        var skip = 0;
        bool stop = false;
        while (!stop)
        {
            var employeesBatch = await context.Employees
                .AsNoTracking()
                .Include(e => e.Roles)
                .Include(e => e.Faces)
                .Include(e => e.Fingerprints)
                .Where(filter)
                .OrderBy(f => f.InternalId)
                .Skip(skip * batchSize)
                .Take(batchSize)
                .ToListAsync();
            if (employeesBatch.Count == 0)
            {
                stop = true;
                continue;
            }

            yield return employeesBatch;
            skip++;
        }
    }


    /// <summary>
    /// Soft-deletes every employee whose ExternalId is absent from externalIds and returns their
    /// external ids; an empty input marks all employees. Already-deleted employees match too. The
    /// query is never materialized, so Count, the foreach and the final Select each run it against
    /// the database, and the returned list comes from the last run, after the save.
    /// </summary>
    public async Task<List<int>> DeleteNotIncludedEmployees(IEnumerable<int> externalIds)
    {
        using var context = _contextFactory.CreateDbContext();
        var employees = context.Employees.Where(e =>
            !externalIds.Any(id => id == e.ExternalId));
        if (employees.Count() == 0)
            return [];

        foreach (var employee in employees)
        {
            employee.IsDeleted = true;
        }

        await context.SaveChangesAsync();
        return employees.Select(e => e.ExternalId).ToList();
    }

    /// <summary>
    /// Soft-deletes every other live face of the same employee, where "other" means a different
    /// ImageHashCode, and sets IsSyncedToServer to false on each. The current face, and any face
    /// sharing its hash, stays live.
    /// </summary>
    public async Task MarkOldFacesAsDeleted(Face currentFace)
    {
        using var context = await _contextFactory.CreateDbContextAsync();
        var oldFaces = context.Faces.Where(f =>
            f.EmployeeExternalId == currentFace.EmployeeExternalId
            && f.ImageHashCode != currentFace.ImageHashCode
            && !f.IsDeleted);

        foreach (var face in oldFaces)
        {
            face.IsDeleted = true;
            face.IsSyncedToServer = false;
        }

        await context.SaveChangesAsync();
    }

    /// <summary>
    /// Looks up by the local InternalId and throws NotFoundException when absent. The two IfExists
    /// methods below look up by Id instead and return null.
    /// </summary>
    public async Task<Fingerprint> GetFingerprintByInternalId(int fingerprintInternalId)
    {
        using var context = await _contextFactory.CreateDbContextAsync();
        var fingerprint = context.Fingerprints.AsNoTracking()
            .FirstOrDefault(f => f.InternalId == fingerprintInternalId);
        if (fingerprint is null)
            throw new NotFoundException("Fingerprint", fingerprintInternalId);
        return fingerprint;
    }

    public async Task<Face?> GetFaceByExternalIdIfExists(int faceExternalId)
    {
        using var context = await _contextFactory.CreateDbContextAsync();
        // faceExternalId is compared with Face.Id, the field that SaveFaceByEmployee treats as the
        // second lookup key after InternalId.
        var face = context.Faces.AsNoTracking().FirstOrDefault(f => f.Id == faceExternalId);
        return face;
    }

    public async Task<Fingerprint?> GetFingerprintByExternalIdIfExists(int fingerprintId)
    {
        using var context = await _contextFactory.CreateDbContextAsync();
        var fingerprint = context.Fingerprints.AsNoTracking().FirstOrDefault(f => f.Id == fingerprintId);
        return fingerprint;
    }

    /// <summary>
    /// Matches by comparing the lower-cased string forms of the stored and requested Uuid, so
    /// employees with a null Uuid never match. Deleted employees are included. Roles are loaded,
    /// but not their access rights.
    /// </summary>
    public async Task<Employee> GetEmployeeByUuid(Guid employeeId)
    {
        using var context = await _contextFactory.CreateDbContextAsync();
        var employee = context.Employees.AsNoTracking().Include(e => e.Roles)
            .FirstOrDefault(f => f.Uuid != null && f.Uuid.ToString().ToLower() == employeeId.ToString().ToLower());
        if (employee is null)
            throw new NotFoundException("Employee", employeeId);
        return employee;
    }
}
