/*
 * Contract for a component with an initialized flag and asynchronous initialization.
 */
using System.Threading.Tasks;

namespace Biometric.Application.Interfaces
{
    public interface IInitializer
    {
        bool IsIntitilized { get; }
        Task Initialize();
    }
}
