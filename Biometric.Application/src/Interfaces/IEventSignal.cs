/*
 * Contract for a signal: one side awaits it with cancellation, another calls Notify.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Biometric.Application.Interfaces
{
    public interface IEventSignal
    {
        public Task WaitAsync(CancellationToken token);

        public void Notify();
    }
}
