/*
 * Contract for employees and their biometric records: faces, fingerprints and unconfirmed faces.
 * Employees are found by external id, internal id, pin code or Guid. Bulk reads stream as
 * IAsyncEnumerable sequences, and their filters arrive as Expression trees rather than compiled
 * delegates.
 */
using Biometric.Core.Models;
using System.Linq.Expressions;

namespace Biometric.Core.Interfaces.Repositories;

public interface IEmployeeRepository
{
    Task SaveFaceByEmployee(Face face);

    Task SaveFingerprintByEmployee(Fingerprint fingerprint);

    /// <summary>
    /// T is constrained only to class, so one method serves any entity type; batchSize defaults to
    /// 100.
    /// </summary>
    IAsyncEnumerable<List<T>> GetEntitiesInBatchesAsync<T>(Expression<Func<T, bool>> filter, int batchSize = 100)
        where T : class;

    /// <summary>
    /// isThrowOnNotFound defaults to true, and the return type is non-nullable either way.
    /// </summary>
    Employee GetEmployeeByExternalId(int externalId, bool isThrowOnNotFound = true);

    Employee GetEmployeeByInternalId(int internalId);

    Employee GetEmployeeByPinCode(string pincode);

    void Save(Employee employee);

    Task<List<int>> DeleteNotIncludedEmployees(IEnumerable<int> externalIds);

    IAsyncEnumerable<Face> GetLastWritedFacesAsync(Expression<Func<Face, bool>> filter, int batchSize = 100);

    Task<Face?> GetLastWritedFaceAsync(int employeeExternalId);

    /// <summary>
    /// Unlike the nullable Face lookups, this one returns a non-nullable Face.
    /// </summary>
    Task<Face> GetFaceByEmployeeAsync(int employeeExternalId, Expression<Func<Face, bool>> filter);

    Task<Fingerprint?> GetFingerprintByInternalId(int fingerprintInternalId);

    Task MarkOldFacesAsDeleted(Face controllerFace);

    Task<UnconfirmedFace?> GetLastWritedUnconfirmedFace(int employeeId);

    IAsyncEnumerable<List<Employee>> GetEmployeesWithFullDataAsync(Expression<Func<Employee, bool>> filter,
        int batchSize = 100);

    IAsyncEnumerable<List<Fingerprint>> GetActiveFingerprintsAsync(int batchSize = 100);

    Task<Face?> GetFaceByExternalIdIfExists(int faceExternalId);

    Task<Fingerprint?> GetFingerprintByExternalIdIfExists(int fingerprintId);

    Task<Employee?> GetEmployeeByUuid(Guid employeeId);
}
