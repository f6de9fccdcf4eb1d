/*
 * Contract for a startup task with a priority, an initialized flag and an asynchronous execute
 * step.
 */
using System.Threading.Tasks;

namespace Biometric.Application.Interfaces
{
    public interface IStartupService
    {
        public int Priority { get; }
        public bool IsIntitilized { get; }
        public Task ExecuteAsync();
    }
}
