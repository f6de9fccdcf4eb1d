/*
 * Periodically synchronizes all active controllers. The interval in minutes is re-read from
 * settings on each pass, so a changed value applies from the next wait. The wait comes before the
 * synchronization, and any error, including cancellation of the delay, is logged before the loop
 * re-checks the token.
 */
using Biometric.Application.Interfaces;
using Biometric.Core.Exceptions;
using Biometric.Core.Interfaces;
using Biometric.Core.Interfaces.Background;
using Microsoft.Extensions.Logging;

namespace Biometric.Application.Services.Background;

public class ControllerSynchronizationService : IBackgroundService
{
    private readonly ILogger<ControllerSynchronizationService> _logger;
    private readonly IControllerService _controllerService;
    private readonly ISettingsProvider _settingsProvider;
    private int? _syncInterval;

    public ControllerSynchronizationService(
        ILogger<ControllerSynchronizationService> logger,
        IControllerService controllerService,
        ISettingsProvider settingsProvider)
    {
        _logger = logger;
        _controllerService = controllerService;
        _settingsProvider = settingsProvider;
        _syncInterval = null;
    }

    public async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        _logger.LogInformation("Controller synchronization service is starting");

        while (!stoppingToken.IsCancellationRequested)
        {
            try
            {
                // Only NotFoundException falls back to 30 minutes. Any other exception from
                // reading the setting goes to the outer catch, and that pass ends without waiting
                // or syncing.
                try { _syncInterval = _settingsProvider.ControllersSyncronizationTimeout; }
                catch (NotFoundException) { _syncInterval = 30; }

                _logger.LogInformation($"Next synchronization in {_syncInterval} minutes");
                await Task.Delay(TimeSpan.FromMinutes(_syncInterval!.Value), stoppingToken);

                _logger.LogInformation("Controller synchronization service is working");
                await _controllerService.SynchronizeActiveControllersAsync();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error occured on controllers synchronization:");
            }
        }

        _logger.LogInformation("Controller synchronization service is stopping.");
    }
}
