/*
 * Contract for managing controllers singly (checking state, starting, stopping, synchronizing) and
 * in bulk over enabled or active ones. Only the single-controller checks and start report a bool;
 * the bulk calls return a bare Task.
 */
using Biometric.Core.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Biometric.Application.Interfaces
{
    public interface IControllerService
    {
        public  Task<bool> IsControllerInAction(Controller controller);
        public Task<bool> IsControllerActive(Controller controller);
        public Task<bool> StartControllerAsync(Controller controller);
        /// <summary>
        /// isExitStop defaults to false, so callers that omit it request an ordinary stop.
        /// </summary>
        public Task StopControllerAsync(Controller controller, bool isExitStop = false);
        public Task SynchronizeControllerAsync(Controller controller);
        public Task StartEnabledControllersAsync();
        public Task StopActiveControllersAsync();
        public Task SynchronizeActiveControllersAsync();
        /// <summary>
        /// The ids come back read-only, so callers cannot change the returned collection.
        /// </summary>
        public Task<IReadOnlyCollection<int>> GetActiveControllerInternalIds();
    }
}
