using Biometric.Core.Authorization;
using Biometric.Core.Enums;
using Biometric.Core.Interfaces;
using Biometric.Core.Interfaces.EventProcessors;
using Biometric.Core.Models;
using MediatR;

namespace Biometric.Application.Requests.Settings.Command.EditSetting
{
    /// <summary>
    /// Stores a new value of a terminal setting once an employee with the right to write the settings
    /// has scanned; the settings provider announces the change.
    /// </summary>
    public class EditSettingCommand : IRequest
    {
        public SettingName Name { get; set; }
        public string Value { get; set; } = null!;
    }

    public class EditSettingCommandHandler : IRequestHandler<EditSettingCommand>
    {
        private readonly ISettingsProvider _settingsProvider;
        private readonly IInternalAuthService _internalAuthService;

        public EditSettingCommandHandler(ISettingsProvider settingsProvider, IInternalAuthService internalAuthService)
        {
            _settingsProvider = settingsProvider;
            _internalAuthService = internalAuthService;
        }

        public async Task Handle(EditSettingCommand request, CancellationToken cancellationToken)
        {
            // Refused access leaves the setting as it was.
            if (!await _internalAuthService.WaitForAccessGranted(new AccessRequest(new AccessRequestSource { Module = AccessModule.Settings, AccessMode = AccessMode.Write })))
                return;
            await _settingsProvider.UpdateSetting(new Setting { Name = request.Name.ToString(), Value = request.Value, Source = SettingSource.Terminal });
        }
    }
}
