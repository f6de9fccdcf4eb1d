/*
 * Reacts to a completed data synchronization by running the terminal registration startup step, so
 * registration is attempted once synchronized organization data exists. Any exception from that
 * step is logged and swallowed, so the notification publisher never sees a failure. A later
 * notification can retry, because the step marks itself initialized only after it succeeds.
 */
using Biometric.Application.Services.Startup;
using Biometric.Core.Enums;
using Biometric.Core.Interfaces;
using MediatR;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;
using Biometric.Core;

namespace Biometric.Application.Notifications.Handlers
{
    public class DataSynchronizationCompletedNotificationHandler : INotificationHandler<DataSynchronizationCompletedNotification>
    {
        private readonly ILogger<DataSynchronizationCompletedNotificationHandler> _logger;
        private readonly EnsureTerminalRegistred _ensureTerminalRegistred;

        public DataSynchronizationCompletedNotificationHandler(ILogger<DataSynchronizationCompletedNotificationHandler> logger, EnsureTerminalRegistred ensureTerminalRegistred)
        {
            _logger = logger;
            _ensureTerminalRegistred = ensureTerminalRegistred;
        }

        public async Task Handle(DataSynchronizationCompletedNotification notification, CancellationToken cancellationToken)
        {
            try
            {
                await _ensureTerminalRegistred.ExecuteAsync();
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Failed to execute {serviceName}", nameof(EnsureTerminalRegistred));
            }
        }
    }
}
