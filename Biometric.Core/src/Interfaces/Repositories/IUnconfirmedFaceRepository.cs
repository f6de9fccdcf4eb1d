/*
 * Synchronous contract for UnconfirmedFace records: save, list all, and fetch one by employee id
 * or by its own id.
 */
using Biometric.Core.Models;

namespace Biometric.Core.Interfaces.Repositories
{
  public interface IUnconfirmedFaceRepository
  {
    void Save(UnconfirmedFace unconfirmedFace);
    IReadOnlyList<UnconfirmedFace> GetAll();
    UnconfirmedFace GetByEmployeeId(int employeeId);
        UnconfirmedFace GetById(int id);
  }
}
