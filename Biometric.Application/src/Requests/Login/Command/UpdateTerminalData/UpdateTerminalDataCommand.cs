using Biometric.Application.Services;
using MediatR;

namespace Biometric.Application.Requests.Login.Command.UpdateTerminalData
{
    /// <summary>
    /// Downloads the organisation, its terminal groups and terminals from the Biometric server.
    /// </summary>
    public class UpdateTerminalDataCommand : IRequest
    {
    }

    public class UpdateTerminalDataCommandHandler : IRequestHandler<UpdateTerminalDataCommand>
    {
        private readonly DataUpdaterService _dataUpdater;

        public UpdateTerminalDataCommandHandler(DataUpdaterService dataUpdater) => _dataUpdater = dataUpdater;

        public Task Handle(UpdateTerminalDataCommand request, CancellationToken cancellationToken) => _dataUpdater.UpdateTerminalData();
    }
}
