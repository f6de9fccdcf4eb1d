using Biometric.Core.Enums;
using Biometric.Core.Interfaces;
using Biometric.Core.Models;
using MediatR;

namespace Biometric.Application.Requests.Settings.Command.EditSetting
{
    /// <summary>
    /// Stores a new value of a terminal setting; the settings provider announces the change.
    /// </summary>
    public class EditSettingCommand : IRequest
    {
        public SettingName Name { get; set; }
        public string Value { get; set; } = null!;
    }

    public class EditSettingCommandHandler : IRequestHandler<EditSettingCommand>
    {
        private readonly ISettingsProvider _settingsProvider;

        public EditSettingCommandHandler(ISettingsProvider settingsProvider) => _settingsProvider = settingsProvider;

        public Task Handle(EditSettingCommand request, CancellationToken cancellationToken) =>
            _settingsProvider.UpdateSetting(new Setting { Name = request.Name.ToString(), Value = request.Value, Source = SettingSource.Terminal });
    }
}
