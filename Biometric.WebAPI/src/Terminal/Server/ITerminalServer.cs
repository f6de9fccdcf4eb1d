/*
 * Contract for a server started on a given port, reporting whether it runs and on which port.
 */
namespace Biometric.WebAPI.Terminal.Server;

public interface ITerminalServer
{
    bool IsRunning { get; }
    int CurrentPort { get; }
    Task StartAsync(int port, CancellationToken cancellation = default);
}
