/*
 * Returns all terminal group settings as name and value pairs for display, copying each stored
 * entity into a view object rather than handing out repository entities.
 */
using Biometric.Application.Requests.TerminalGroupSettings.Request;
using Biometric.Core.Interfaces.Repositories;
using MediatR;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Biometric.Application.Requests.TerminalGroupSettings.Request.GetTerminalGroupSettings
{
    public class GetTerminalGroupSettingsRequest : IRequest<IReadOnlyList<TerminalGroupSettingView>>
    {

    }

    public class GetTerminalGroupSettingsRequestHandler : IRequestHandler<GetTerminalGroupSettingsRequest, IReadOnlyList<TerminalGroupSettingView>>
    {
        private readonly ILogger<GetTerminalGroupSettingsRequestHandler> _logger;
        private readonly ITerminalGroupSettingsRepository _repo;

        public GetTerminalGroupSettingsRequestHandler(ILogger<GetTerminalGroupSettingsRequestHandler> logger, ITerminalGroupSettingsRepository terminalGroupSettingsRepository)
        {
            _logger = logger;
            _repo = terminalGroupSettingsRepository;
        }
        public async Task<IReadOnlyList<TerminalGroupSettingView>> Handle(GetTerminalGroupSettingsRequest request, CancellationToken cancellationToken)
        {
            // The list lives outside the try so the caller still gets a list on a repository
            // failure: empty if loading failed, or the items added before the error.
            List<TerminalGroupSettingView> settings = new List<TerminalGroupSettingView>();
            try
            {
                var settingsFromRepo = await _repo.GetAllSettings();
                foreach (var setting in settingsFromRepo)
                {
                    // Only Name and Value are carried over; any other stored fields are dropped.
                    var item = new TerminalGroupSettingView() { Name = setting.Name, Value = setting.Value };
                    settings.Add(item);
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Unknown error occured:");
            }

            // Wrapping the list as read-only keeps callers from adding to the returned collection.
            return settings.AsReadOnly();
        }
    }
}
