/*
 * Contract for asynchronously starting and stopping a broadcast.
 */
using System.Threading.Tasks;

namespace Biometric.Application.Interfaces
{
    public interface IBroadCastService
    {
        public Task StartBroadCastAsync();
        public Task StopBroadCastAsync();
    }
}
