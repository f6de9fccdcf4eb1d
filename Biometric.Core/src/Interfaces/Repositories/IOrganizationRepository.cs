/*
 * Contract for the organization, terminal group and terminal records. Getters return nullable
 * results, and GetCurrentTerminal returns a Task even though its name lacks the Async suffix.
 */
using Biometric.Core.Models;

namespace Biometric.Core.Interfaces.Repositories;

public interface IOrganizationRepository
{
    public Task SaveOrganizationAsync(Organization organization);

    Task<Organization?> GetOrganizationAsync();

    Task<TerminalGroup?> GetCurrentTerminalGroupAsync();

    Task<Terminal?> GetCurrentTerminal();

    Task SaveTerminalGroupAsync(TerminalGroup terminalGroup);

    Task SaveTerminalAsync(Terminal terminal);

    Task<IReadOnlyCollection<TerminalGroup>> GetAllTerminalGroupsAsync();
}
