/*
 * Loads the organisation and the terminal groups from the local store and flattens them into one
 * view for the login screen. A missing organisation is tolerated, while the groups are always
 * read.
 */
using Biometric.Core.Exceptions;
using Biometric.Core.Interfaces.Repositories;
using Biometric.Core.Models;
using MediatR;

namespace Biometric.Application.Requests.Login.Request.GetTerminalData
{
    /// <summary>
    /// The organisation and the active terminal groups that this terminal can join, from the local store.
    /// </summary>
    public class GetTerminalDataRequest : IRequest<TerminalDataView>
    {
    }

    public class TerminalDataView
    {
        public string? NetworkName { get; set; }
        public string? OrganizationName { get; set; }
        public TerminalGroupDataView[] TerminalGroups { get; set; } = [];
    }

    public class TerminalGroupDataView
    {
        public int Id { get; set; }
        public string? Name { get; set; }
        public int TerminalsCount { get; set; }
        public bool IsMainTerminalExist { get; set; }
    }

    public class GetTerminalDataRequestHandler : IRequestHandler<GetTerminalDataRequest, TerminalDataView>
    {
        private readonly IOrganizationRepository _organizationRepository;

        public GetTerminalDataRequestHandler(IOrganizationRepository organizationRepository) => _organizationRepository = organizationRepository;

        public async Task<TerminalDataView> Handle(GetTerminalDataRequest request, CancellationToken cancellationToken)
        {
            // Stays null when the store throws NotFoundException, so both names in the view come
            // out null.
            Organization? organization = null;
            try
            {
                organization = await _organizationRepository.GetOrganizationAsync();
            }
            catch (NotFoundException)
            {
                // The server has sent no organisation yet: the screen shows the groups alone.
            }
            // The groups are read even without an organisation.
            var groups = await _organizationRepository.GetAllTerminalGroupsAsync();
            return new TerminalDataView
            {
                NetworkName = organization?.NetworkName,
                OrganizationName = organization?.Name,
                TerminalGroups = groups.Where(g => g.IsActive && !g.IsDeleted).Select(g => new TerminalGroupDataView
                {
                    Id = g.Id,
                    Name = g.Name,
                    TerminalsCount = g.Terminals?.Count(t => !t.IsDeleted) ?? 0,
                    IsMainTerminalExist = g.Terminals?.Any(t => t.IsMain && !t.IsDeleted) ?? false
                }).ToArray()
            };
        }
    }
}
