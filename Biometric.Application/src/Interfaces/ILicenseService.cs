/*
 * Contract for taking and freeing a license slot by controller id, each reporting success as a
 * bool.
 */
using System.Threading.Tasks;

namespace Biometric.Application.Interfaces
{
    public interface ILicenseService
    {
        public Task<bool> TakeLicenseSlotAsync(int controllerId);
        public Task<bool> FreeLicenseSlotAsync(int controllerId);
    }
}
