/*
 * Once a day, at the configured end of the working day, checks whether any license has Used above
 * Total and, if so, stops the active controllers and starts the enabled ones again. Each pass
 * computes the wait until that time, sleeps, and then runs the check. Errors in either step are
 * logged, and the loop continues until the token is cancelled.
 */
using Biometric.Application.Interfaces;
using Biometric.Core.Interfaces;
using Biometric.Core.Interfaces.Background;
using Biometric.Core.Interfaces.Repositories;
using Microsoft.Extensions.Logging;

namespace Biometric.Application.Services.Background;

public class ControllerRestartService : IBackgroundService
{
    private readonly ILogger<ControllerRestartService> _logger;
    private readonly ILicenseRepository _licenseRepository;
    private readonly IControllerService _controllerService;
    private readonly ISettingsProvider _settingsProvider;

    public ControllerRestartService(
        ILogger<ControllerRestartService> logger,
        ILicenseRepository licenseRepository,
        IControllerService controllerService,
        ISettingsProvider settingsProvider)
    {
        _logger = logger;
        _licenseRepository = licenseRepository;
        _controllerService = controllerService;
        _settingsProvider = settingsProvider;
    }

    public async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        _logger.LogInformation("Controller restart service is starting");

        while (!cancellationToken.IsCancellationRequested)
        {
            try
            {
                var delay = CalculateDelay();

                _logger.LogTrace("Next licenses verification in {delay}", delay);
                await Task.Delay(delay, cancellationToken);

                _logger.LogTrace("Controller restart service is working");
                await RestartControllersIfRequired(cancellationToken);
                _logger.LogTrace("Controller restart service is done");
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error occured while proccessing controller restart service:");
            }
        }

        _logger.LogInformation("Controller restart service is stopping.");
    }

    /// <summary>
    /// Builds today's end-of-day time from the setting's hour, minute and second, moves it to
    /// tomorrow if that time has passed, and returns the time left until it. For example, now 19:30
    /// with an end of 18:00 gives tomorrow 18:00, a delay of 22h30m. Any exception while reading
    /// the setting gives a one-hour delay instead.
    /// </summary>
    private TimeSpan CalculateDelay()
    {
        TimeSpan syncInterval;
        try
        {
            var currentDatetimeNow = DateTime.Now;
            var endWorkingDate = _settingsProvider.TimeEndWorkingDate;
            var workingDayCompleteDatetime = new DateTime(currentDatetimeNow.Year, currentDatetimeNow.Month, currentDatetimeNow.Day,
                endWorkingDate.Hour, endWorkingDate.Minute, endWorkingDate.Second);

            // The comparison is strict, so exactly at the end time the delay is zero and the check
            // runs at once. The next pass then falls past the end time and waits until tomorrow.
            if (currentDatetimeNow > workingDayCompleteDatetime) workingDayCompleteDatetime += TimeSpan.FromDays(1);
            syncInterval = workingDayCompleteDatetime - currentDatetimeNow;
        }
        catch
        {
            syncInterval = TimeSpan.FromHours(1);
        }

        return syncInterval;
    }

    private async Task RestartControllersIfRequired(CancellationToken cancellationToken)
    {
        try
        {
            if (cancellationToken.IsCancellationRequested) return;
            var licenses = _licenseRepository.GetAllLicenses().ToList();
            // A restart needs at least one license with Used strictly greater than Total. Used
            // equal to Total does not trigger it.
            if (!licenses.Any(l => l.Used > l.Total))
            {
                _logger.LogInformation("No found any license required redistribution");
                return;
            }

            // Stopping is awaited before starting, so the two steps never overlap. If stopping
            // throws, nothing is started again in this pass.
            await _controllerService.StopActiveControllersAsync();
            await _controllerService.StartEnabledControllersAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to restart controllers");
        }
    }
}
