/*
 * Runs a loop that, about once a minute until the stop token is cancelled, asks the duration-limit
 * processor to verify and close attendances. Each pass waits first and then calls the processor.
 * Any exception, including the cancellation thrown by the delay, is logged, and the while
 * condition then ends the loop.
 */
using Biometric.Core.Interfaces;
using Biometric.Core.Interfaces.Background;
using Microsoft.Extensions.Logging;

namespace Biometric.Application.Services.Background;

public class AttendanceDurationLimitService : IBackgroundService
{
    private readonly ILogger<AttendanceDurationLimitService> _logger;
    private readonly IAttendanceDurationLimitProcessor _processor;
    private readonly TimeSpan _syncInterval = TimeSpan.FromMinutes(1);

    public AttendanceDurationLimitService(
        ILogger<AttendanceDurationLimitService> logger,
        IAttendanceDurationLimitProcessor processor)
    {
        _logger = logger;
        _processor = processor;
    }

    public async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        _logger.LogInformation("Attendance duration limit service is starting");

        while (!stoppingToken.IsCancellationRequested)
        {
            try
            {
                _logger.LogTrace($"Next attendances verification in {_syncInterval} minutes");
                // Because the wait comes before the call, nothing is verified during the first
                // minute after start.
                await Task.Delay(_syncInterval, stoppingToken);

                _logger.LogTrace("Attendance duration limit service is working");
                await _processor.VerifyAndCloseAttendancesAsync();
                _logger.LogTrace("Attendance duration limit service is done");
            }
            catch (Exception ex)
            {
                // A cancellation during the delay is also logged here as an error, and the loop
                // then stops when it re-checks the token.
                _logger.LogError(ex, "Error occured while proccessing attendance duration limit service:");
            }
        }

        _logger.LogInformation("Attendance duration limit service is stopping.");
    }
}
