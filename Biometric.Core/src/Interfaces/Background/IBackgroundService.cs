/*
 * Contract for one long-running method; the token lets its host ask it to stop.
 */
namespace Biometric.Core.Interfaces.Background;

public interface IBackgroundService
{
    /// <summary>
    /// Основной метод сервиса, выполняющийся в фоне
    /// </summary>
    Task ExecuteAsync(CancellationToken cancellationToken);
}
