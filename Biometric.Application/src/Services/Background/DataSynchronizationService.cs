using Biometric.Core.Interfaces;
using Biometric.Core.Interfaces.Background;
using Microsoft.Extensions.Logging;

namespace Biometric.Application.Services.Background;

/// <summary>
/// Synchronises the terminal's data with the Biometric server every SyncronizationTimeout minutes while the
/// terminal is logged in: the attendances not yet pushed go first, then the download.
/// </summary>
public class DataSynchronizationService : IBackgroundService
{
    private readonly ILogger<DataSynchronizationService> _logger;
    private readonly DataUpdaterService _dataUpdater;
    private readonly ISettingsProvider _settingsProvider;

    public DataSynchronizationService(ILogger<DataSynchronizationService> logger, DataUpdaterService dataUpdater, ISettingsProvider settingsProvider)
    {
        _logger = logger;
        _dataUpdater = dataUpdater;
        _settingsProvider = settingsProvider;
    }

    public async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            try
            {
                await Task.Delay(TimeSpan.FromMinutes(_settingsProvider.SyncronizationTimeout), stoppingToken);
                if (_settingsProvider.IsSuccessfulInitialLogin)
                    await _dataUpdater.UpdateData(true);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error occured on data synchronization:");
            }
        }
    }
}
