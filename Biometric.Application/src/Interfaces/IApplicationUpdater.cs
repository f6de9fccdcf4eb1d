/*
 * Contract for checking whether an update is available and downloading and installing it,
 * optionally as a manual update.
 */
using System.Threading.Tasks;

namespace Biometric.Application.Interfaces
{
    public interface IApplicationUpdater
    {
        public bool IsUpdateAvaibleToDownload { get; }

        public Task DownloadAndInstall(bool isManualUpdate = false);

        public Task<bool> IsUpdateAvaible();
    }
}
