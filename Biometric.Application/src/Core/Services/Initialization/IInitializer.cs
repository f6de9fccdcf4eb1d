/*
 * A single asynchronous Initialize step whose returned Task callers await.
 */
namespace Biometric.Application.Core.Services.Initialization
{
    public interface IInitializer
    {
        Task Initialize();
    }
}
