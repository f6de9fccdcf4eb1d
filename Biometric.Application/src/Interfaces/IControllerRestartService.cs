/*
 * Contract for asynchronously processing a change to a License.
 */
using Biometric.Core.Models;
using System.Threading.Tasks;

namespace Biometric.Application.Interfaces
{
    public interface IControllerRestartService
    {
        public Task ProcessLicenseChange(License license);
    }
}
