using Biometric.Application.Interfaces;
using Biometric.Application.Services;
using Biometric.Application.Services.Startup;
using Biometric.Core.Interfaces;
using MediatR;
using Microsoft.Extensions.DependencyInjection;

namespace Biometric.Application.Requests.Login.Command.SelectTerminalGroup
{
    /// <summary>
    /// Makes the chosen group this terminal's group, registers the terminal in it and downloads the
    /// group's settings when it stood in another one, and opens the main screens.
    /// </summary>
    public class SelectTerminalGroupCommand : IRequest
    {
        public int TerminalGroupId { get; set; }
    }

    public class SelectTerminalGroupCommandHandler : IRequestHandler<SelectTerminalGroupCommand>
    {
        private readonly ISettingsProvider _settingsProvider;
        private readonly IServiceProvider _services;
        private readonly IApplicationStateManager _stateManager;

        public SelectTerminalGroupCommandHandler(ISettingsProvider settingsProvider, IServiceProvider services, IApplicationStateManager stateManager)
        {
            _settingsProvider = settingsProvider;
            _services = services;
            _stateManager = stateManager;
        }

        public async Task Handle(SelectTerminalGroupCommand request, CancellationToken cancellationToken)
        {
            if (_settingsProvider.CurrnetTerminalGroupId != request.TerminalGroupId)
            {
                _settingsProvider.CurrnetTerminalGroupId = request.TerminalGroupId;
                _settingsProvider.CurrnetTerminalId = null;
                // A new registration run: the one of the start has already registered the terminal.
                await ActivatorUtilities.CreateInstance<EnsureTerminalRegistred>(_services).ExecuteAsync();
                await _services.GetRequiredService<DataUpdaterService>().UpdateTerminalGroupSettings();
            }
            await _stateManager.ChangeState(ApplicationState.TerminalGroupSelected);
        }
    }
}
