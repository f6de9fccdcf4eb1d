/*
 * Applies a user's edit to one terminal group setting. The handler validates the value, waits for
 * write access to the Settings module, loads the setting by name and stores the new value through
 * the settings provider. It then starts pushing the setting to the server without waiting and
 * publishes an edit event with the old and new values. Every failure, including a missing setting
 * or an empty value, ends in the single catch, where it is logged, so the command never reports an
 * error to its sender.
 */
using Biometric.Core.Authorization;
using Biometric.Core.Enums;
using Biometric.Core.Exceptions;
using Biometric.Core.Interfaces;
using Biometric.Core.Interfaces.EventProcessors;
using Biometric.Core.Models;
using Biometric.Core.Services;
using MediatR;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;
using Biometric.Application.Interfaces;
using Biometric.Application.Models;
using Biometric.Application.Notifications.Events;

namespace Biometric.Application.Requests.TerminalGroupSettings.Command.EditTerminalGroupSetting
{
    /// <summary>
    /// Name selects an existing setting; Value must be non-empty or the handler rejects the
    /// command.
    /// </summary>
    public class EditTerminalGroupSettingCommand : IRequest
    {
        public string Name { get; set; } = null!;
        public string Value { get; set; } = null!;
    }


}

namespace Biometric.Application.Requests.TerminalGroupSettings.Command.EditTerminalGroupSetting
{
    public class EditTerminalGroupSettingCommandHandler : IRequestHandler<EditTerminalGroupSettingCommand>
    {
        private readonly ILogger<EditTerminalGroupSettingCommandHandler> _logger;
        private readonly IInternalAuthService _internalAuthService;
        private readonly ITerminalGroupSettingsProvider _settingsProvider;
        private readonly ITerminalGroupSettingsSender _sender;
        private readonly IMediator _mediator;

        public EditTerminalGroupSettingCommandHandler(ILogger<EditTerminalGroupSettingCommandHandler> logger,
                                    IInternalAuthService internalAuthService,
                                    ITerminalGroupSettingsProvider settingsProvider,
                                    ITerminalGroupSettingsSender sender,
                                    IMediator mediator)

        {
            _logger = logger;
            _internalAuthService = internalAuthService;
            _settingsProvider = settingsProvider;
            _sender = sender;
            _mediator = mediator;
        }

        public async Task Handle(EditTerminalGroupSettingCommand request, CancellationToken cancellationToken)
        {
            try
            {
                // An empty string is rejected the same way as null; the thrown exception is only
                // logged by the catch below.
                if (String.IsNullOrEmpty(request.Value))
                    throw new ArgumentNullException(nameof(request.Value));

                _logger.LogDebug("Recived command to set settting " + request.Name + " value " + request.Value);

                // A denied access grant ends the command silently, with nothing saved and nothing
                // logged.
                if (await _internalAuthService.WaitForAccessGranted(new AccessRequest(
                    new AccessRequestSource 
                    { Module = AccessModule.Settings, AccessMode = AccessMode.Write 
                    }))== false)
                {
                    return;
                }

                var setting = await _settingsProvider.GetSettingByNameAsync(request.Name);;
                if (setting == null)
                {
                    throw new NotFoundException(nameof(TerminalGroupSetting), request.Name);
                }

                // The previous value is kept before the overwrite so the edit event can report
                // both values.
                string oldValue = setting.Value;

                setting.Value = request.Value;
                await _settingsProvider.UpdateSetting(setting);
#pragma warning disable CS4014 // Because this call is not awaited, execution of the current method continues before the call is completed
                // Not awaited, so the command goes on before the server push finishes; exceptions
                // raised inside the push do not reach this method's catch.
                _sender.PostOrPatchAsync(setting);
#pragma warning restore CS4014 // Because this call is not awaited, execution of the current method continues before the call is completed
                // Falls back to 0 when no employee has been authorized yet.
                var employeeId = _internalAuthService.LastAuthorizedEmployee?.ExternalId ?? 0;
                // Publish is awaited, so handler errors are caught by this try.
                await _mediator.Publish(new SettingEditEvent(employeeId, setting.Name, oldValue, setting.Value));
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error occured while trying to edit setting");
            }
        }
    }
}
