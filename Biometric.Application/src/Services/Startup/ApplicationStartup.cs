using Biometric.Application.Interfaces;
using Biometric.Application.UI.Model;
using Biometric.Core.Interfaces;
using Biometric.Core.Interfaces.Background;
using Biometric.WebAPI.Terminal.Server;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Biometric.Application.Services.Startup
{
    /// <summary>
    /// Starts the app's parts when the host starts (the store's first context has created its schema):
    /// the startup services in priority order, the background services, the terminal server on the
    /// listener port and the enabled controllers; at stop the active controllers stop.
    /// The main window's model is created first, so a terminal that is logged in has its client ready.
    /// </summary>
    public class ApplicationStartup : IHostedService
    {
        private readonly ILogger<ApplicationStartup> _logger;
        private readonly IEnumerable<IStartupService> _startupServices;
        private readonly IEnumerable<IBackgroundService> _backgroundServices;
        private readonly ITerminalServer _terminalServer;
        private readonly ISettingsProvider _settingsProvider;
        private readonly IControllerService _controllerService;
        private readonly CancellationTokenSource _stopping = new();

        public ApplicationStartup(ILogger<ApplicationStartup> logger,
            IEnumerable<IStartupService> startupServices, IEnumerable<IBackgroundService> backgroundServices,
            ITerminalServer terminalServer, ISettingsProvider settingsProvider, MainWindowModel mainWindowModel,
            IControllerService controllerService)
        {
            _logger = logger;
            _startupServices = startupServices;
            _backgroundServices = backgroundServices;
            _terminalServer = terminalServer;
            _settingsProvider = settingsProvider;
            _controllerService = controllerService;
        }

        public async Task StartAsync(CancellationToken cancellationToken)
        {
            foreach (var service in _startupServices.OrderBy(s => s.Priority))
            {
                try
                {
                    await service.ExecuteAsync();
                }
                catch (Exception e)
                {
                    _logger.LogError(e, "Failed to execute {service}", service.GetType().Name);
                }
            }

            foreach (var service in _backgroundServices)
                _ = service.ExecuteAsync(_stopping.Token);

            await _terminalServer.StartAsync(_settingsProvider.ControllerListenerPort, cancellationToken);

            // The enabled controllers start once the terminal is logged in (each start takes its licence).
            if (_settingsProvider.IsSuccessfulInitialLogin)
                await _controllerService.StartEnabledControllersAsync();
        }

        public async Task StopAsync(CancellationToken cancellationToken)
        {
            _stopping.Cancel();
            await _controllerService.StopActiveControllersAsync();
            if (_terminalServer is IAsyncDisposable server)
                await server.DisposeAsync();
        }
    }
}
