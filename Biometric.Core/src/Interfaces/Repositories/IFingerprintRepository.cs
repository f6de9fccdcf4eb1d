/*
 * Contract with a single synchronous Save for Fingerprint records.
 */
using Biometric.Core.Models;

namespace Biometric.Core.Interfaces.Repositories;

public interface IFingerprintRepository
{
    void Save(Fingerprint fingerprint);
}
