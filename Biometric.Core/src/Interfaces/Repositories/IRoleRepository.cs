/*
 * Contract with a single synchronous Save for Role records.
 */
using Biometric.Core.Models;

namespace Biometric.Core.Interfaces.Repositories;

public interface IRoleRepository
{
    void Save(Role role);
}
