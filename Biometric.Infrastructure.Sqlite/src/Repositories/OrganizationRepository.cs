/*
 * Stores and reads the organization, its terminal groups and terminals through an EF Core
 * `ApplicationContext`. Each method gets its own context from the factory and disposes it on
 * return, so calls share no tracked state. Reads use `AsNoTracking`, so the entities they return
 * are detached from any context. Each save looks a row up by `Id` and either copies the incoming
 * fields onto the tracked row or adds the incoming object. The "current" group and terminal are
 * found through a `Settings` row whose `Value` holds the target `Id` as text.
 */
using Biometric.Core.Enums;
using Biometric.Core.Exceptions;
using Biometric.Core.Interfaces.Repositories;
using Biometric.Core.Models;
using Microsoft.EntityFrameworkCore;

namespace Biometric.Infrastructure.Sqlite.Repositories;

public class OrganizationRepository : IOrganizationRepository {
    private readonly IDbContextFactory<ApplicationContext> _contextFactory;

    public OrganizationRepository(IDbContextFactory<ApplicationContext> contextFactory) {
        _contextFactory = contextFactory;
    }

    public async Task SaveOrganizationAsync(Organization organization)
    {
        await using var context = await _contextFactory.CreateDbContextAsync();
        // The row comes back tracked, so the assignments below are picked up as changes by
        // `SaveChangesAsync` without any explicit `Update` call.
        var existingOrganization = context.Organizations.FirstOrDefault(o => o.Id == organization.Id);

        if (existingOrganization != null)
        {
            existingOrganization.Name = organization.Name;
            existingOrganization.Uuid = organization.Uuid;
            existingOrganization.ExtId = organization.ExtId;
            existingOrganization.IsActive = organization.IsActive;
            existingOrganization.Code = organization.Code;
            existingOrganization.TimeZone = organization.TimeZone;
            existingOrganization.NetworkId = organization.NetworkId;
            existingOrganization.NetworkName = organization.NetworkName;
            existingOrganization.UserId = organization.UserId;
        }
        else
        {
            // No row has this `Id`, so the caller's own instance is inserted as a new row.
            context.Organizations.Add(organization);
        }

        await context.SaveChangesAsync();
    }

    public async Task<Organization> GetOrganizationAsync()
    {
        await using var context = await _contextFactory.CreateDbContextAsync();
        // No `OrderBy` is applied. If more than one organization row exists, this code does not
        // fix which one is returned.
        var organization = context.Organizations.AsNoTracking().FirstOrDefault();

        return organization ?? throw new NotFoundException("organization", "Any");
    }

    public async Task<TerminalGroup> GetCurrentTerminalGroupAsync()
    {
        await using var context = await _contextFactory.CreateDbContextAsync();
        // The setting's `Value` is expected to hold the current terminal group's `Id` as text.
        var currentTermianlGroupId = context.Settings.FirstOrDefault(s => s.Name == SettingName.CurrentTerminalGroupId.ToString());
        // Both a missing setting row and an empty `Value` end here with the same
        // `NotFoundException`.
        if(string.IsNullOrEmpty(currentTermianlGroupId?.Value))
        {
            throw new NotFoundException("Setting", SettingName.CurrentTerminalGroupId.ToString());
        }
        var terminalGroup = context.TerminalGroups.AsNoTracking().
            Include(tg => tg.Terminals).FirstOrDefault(tg => tg.Id.ToString() == currentTermianlGroupId.Value);
        if(terminalGroup == null)
        {
            throw new NotFoundException("TerminalGroup", currentTermianlGroupId.Value);
        }
        
        return terminalGroup;
    }
    public async Task<Terminal> GetCurrentTerminal()
    {
        await using var context = await _contextFactory.CreateDbContextAsync();
        var currentTermianlId = context.Settings.FirstOrDefault(s => s.Name == SettingName.CurrentTerminalId.ToString());
        if (string.IsNullOrEmpty(currentTermianlId?.Value))
        {
            throw new NotFoundException("Setting", SettingName.CurrentTerminalId.ToString());
        }
        // This follows the same string match on `Id` as the group lookup, but loads the terminal's
        // `TerminalGroup` instead of a collection.
        var terminal = context.Terminals.AsNoTracking().Include(t => t.TerminalGroup).FirstOrDefault(tg => tg.Id.ToString() == currentTermianlId.Value);

        if (terminal == null)
        {
            throw new NotFoundException("TerminalGroup", currentTermianlId.Value);
        }

        return terminal;
    }
    public async Task SaveTerminalGroupAsync(TerminalGroup terminalGroup)
    {
        await using var context = await _contextFactory.CreateDbContextAsync();
        var existingTerminalGroup = context.TerminalGroups.FirstOrDefault(tg => tg.Id == terminalGroup.Id);

        if (existingTerminalGroup != null)
        {
            existingTerminalGroup.Name = terminalGroup.Name;
            existingTerminalGroup.ExternalId = terminalGroup.ExternalId;
            existingTerminalGroup.IsActive = terminalGroup.IsActive;
            existingTerminalGroup.IsDeleted = terminalGroup.IsDeleted;
        }
        else
        {
            context.TerminalGroups.Add(terminalGroup);
        }

        await context.SaveChangesAsync();
    }

    public async Task SaveTerminalAsync(Terminal terminal)
    {
        await using var context = await _contextFactory.CreateDbContextAsync();
        var existingTerminal = context.Terminals.FirstOrDefault(tg => tg.Id == terminal.Id);
        // `terminal.TerminalGroup` must be non-null here, because its `Id` is read
        // unconditionally.
        var terminalGroup = context.TerminalGroups.FirstOrDefault(tg => tg.Id == terminal.TerminalGroup.Id);
        // If the referenced group does not exist, the method returns without saving anything and
        // without reporting an error.
        if (terminalGroup == null)
            return;
        // This points the terminal at the group instance this context already tracks, not at the
        // caller's separate object with the same key.
        terminal.TerminalGroup = terminalGroup;
        if (existingTerminal != null)
        {
            existingTerminal.Address = terminal.Address;
            existingTerminal.IsMain = terminal.IsMain;
            existingTerminal.Port = terminal.Port;
            existingTerminal.ExternalId = terminal.ExternalId;
            existingTerminal.TerminalGroup =   terminal.TerminalGroup;
            existingTerminal.IsDeleted = terminal.IsDeleted;
        }
        else
        {
            context.Terminals.Add(terminal);
        }

        await context.SaveChangesAsync();
    }
    public async Task<IReadOnlyCollection<TerminalGroup>> GetAllTerminalGroupsAsync()
    {
        await using var context = await _contextFactory.CreateDbContextAsync();
        // `ToList` materializes the groups and their terminals before the context is disposed.
        return context.TerminalGroups.AsNoTracking().Include(t => t.Terminals).ToList().AsReadOnly();
    }
}
