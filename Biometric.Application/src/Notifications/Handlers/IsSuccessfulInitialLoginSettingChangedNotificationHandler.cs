/*
 * Listens to every setting change notification but acts only when the changed setting is
 * IsSuccessfulInitialLogin, then triggers a data update with the flag true. A failure of that
 * update is logged as a first synchronization error and not rethrown, so the publisher and other
 * handlers continue.
 */
using Biometric.Application.Services;
using Biometric.Core.Enums;
using Biometric.Core.Events;
using Biometric.Core.Interfaces;
using MediatR;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Biometric.Application.Notifications.Handlers
{
    public class IsSuccessfulInitialLoginSettingChangedNotificationHandler : INotificationHandler<SettingChangedNotification>
    {
        private readonly ILogger<IsSuccessfulInitialLoginSettingChangedNotificationHandler> _logger;
        private readonly DataUpdaterService _dataUpdater;
        public IsSuccessfulInitialLoginSettingChangedNotificationHandler(ILogger<IsSuccessfulInitialLoginSettingChangedNotificationHandler> logger,
            DataUpdaterService dataUpdater)
        {
            _logger = logger;
            _dataUpdater = dataUpdater;
        }

        public async Task Handle(SettingChangedNotification notification, CancellationToken cancellationToken)
        {
            // Names are compared with the enum member's string form, so the stored setting name
            // must match it exactly.
            if (notification.Setting.Name != SettingName.IsSuccessfulInitialLogin.ToString())
                return;
            try
            {
                await _dataUpdater.UpdateData(true);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error occured on first synchronization");
            }
        }
    }
}
