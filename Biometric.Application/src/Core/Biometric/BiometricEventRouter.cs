/*
 * Routes each incoming biometric event to exactly one processing service. A pending internal
 * access request takes precedence over every other route. Otherwise the controller's own working
 * mode picks the route, or the configured BiometricMode when the controller's mode is Undefined.
 * "Main" goes to front authentication and "TimeControl" goes to time control. Any other mode name
 * is logged as an error and the event is not processed.
 */
using Biometric.Application.Core.DTOs;
using Biometric.Application.Core.Entity.Models;
using Biometric.Application.Core.Biometric.EventProcessors;
using Biometric.Application.Core.Settings;
using Microsoft.Extensions.Logging;
using System;

namespace Biometric.Application.Core.Biometric;

public sealed class BiometricEventRouter
{
    private readonly ILogger _logger;
    private readonly SettingsProvider _settingsProvider;
    private readonly TimeControlService _timeControlService;
    private readonly FrontAuthService _frontAuthService;
    private readonly InternalAuthService _internalAuthService;

    public BiometricEventRouter(ILogger<BiometricEventRouter> logger, SettingsProvider settingsProvider, TimeControlService timeControlService, FrontAuthService frontAuthService, InternalAuthService internalAuthService)
    {
        _logger = logger;
        _settingsProvider = settingsProvider;
        _timeControlService = timeControlService;
        _frontAuthService = frontAuthService;
        _internalAuthService = internalAuthService;
    }

    public void EventHandler(BiometricEventDto eventDto)
    {
        _logger.LogInformation($"Recived event for employee: {eventDto.Employee}");
        // This check comes before mode selection, so a pending internal access request captures
        // the event whatever the controller's mode is. The return keeps the event from also
        // reaching a mode service.
        if (_internalAuthService.IsAccessReqested)
        {
            _internalAuthService.ProcessBiometricEvent(eventDto);
            return;
        }
        // For example, a controller set to Undefined with BiometricMode "TimeControl" goes to time
        // control, while a controller set to Main goes to front authentication whatever the
        // setting says. Both the names and the setting must match the case labels exactly.
        var eventMode = eventDto.Controller.WorkingMode == WorkingMode.Undefined 
            ? _settingsProvider.BiometricMode
            : Enum.GetName(eventDto.Controller.WorkingMode)!;
        switch (eventMode)
        {
            case "Main":
                _frontAuthService.ProcessBiometricEvent(eventDto); 
                break;
            case "TimeControl":
                _timeControlService.ProcessBiometricEvent(eventDto);
                break;
            default:
                _logger.LogError("Failed to find event process service implementation for Biometric Mode " + eventMode);
                break;
        }
    }
}
