using Biometric.Application.Interfaces;
using Biometric.Application.Services.Startup;
using Biometric.Core.Interfaces;
using MediatR;

namespace Biometric.Application.Requests.Login.Command.SelectTerminalGroup
{
    /// <summary>
    /// Makes the chosen group this terminal's group, registers the terminal there when it is not
    /// registered yet, and opens the main screens.
    /// </summary>
    public class SelectTerminalGroupCommand : IRequest
    {
        public int TerminalGroupId { get; set; }
    }

    public class SelectTerminalGroupCommandHandler : IRequestHandler<SelectTerminalGroupCommand>
    {
        private readonly ISettingsProvider _settingsProvider;
        private readonly EnsureTerminalRegistred _terminalRegistration;
        private readonly IApplicationStateManager _stateManager;

        public SelectTerminalGroupCommandHandler(ISettingsProvider settingsProvider, EnsureTerminalRegistred terminalRegistration,
            IApplicationStateManager stateManager)
        {
            _settingsProvider = settingsProvider;
            _terminalRegistration = terminalRegistration;
            _stateManager = stateManager;
        }

        public async Task Handle(SelectTerminalGroupCommand request, CancellationToken cancellationToken)
        {
            _settingsProvider.CurrnetTerminalGroupId = request.TerminalGroupId;
            await _terminalRegistration.ExecuteAsync();
            await _stateManager.ChangeState(ApplicationState.TerminalGroupSelected);
        }
    }
}
