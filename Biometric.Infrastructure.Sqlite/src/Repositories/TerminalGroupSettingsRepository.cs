/*
 * Loads and saves terminal group settings. Each call creates and disposes its own context from the
 * factory, so calls share no tracked state. Save looks up the stored row by Name, not Id. It then
 * either inserts the given object or copies Value, ExternalId and IsSynchronized onto the stored
 * row.
 */
using Biometric.Core.Interfaces.Repositories;
using Biometric.Core.Models;
using Microsoft.EntityFrameworkCore;

namespace Biometric.Infrastructure.Sqlite.Repositories
{

    public class TerminalGroupSettingsRepository(IDbContextFactory<ApplicationContext> factory) : ITerminalGroupSettingsRepository
    {
        private readonly IDbContextFactory<ApplicationContext> _factory = factory;

        public async Task<IReadOnlyList<TerminalGroupSetting>> GetAllSettings()
        {
            using var context = await _factory.CreateDbContextAsync();
            // The list is built before the context is disposed when the method returns.
            return context.TerminalGroupSettings.AsNoTracking().ToList().AsReadOnly();
        }

        public async Task<TerminalGroupSetting?> GetTerminalGroupSettingByName(string name)
        {
            using var context = await _factory.CreateDbContextAsync();
            return context.TerminalGroupSettings.AsNoTracking().FirstOrDefault(s => s.Name == name);
        }

        public async Task Save(TerminalGroupSetting terminalGroupSetting)
        {
            using var context = await _factory.CreateDbContextAsync();
            // This query is tracked, unlike the reads, so SaveChangesAsync picks up the
            // assignments below.
            var current = context.TerminalGroupSettings.FirstOrDefault(s => s.Name == terminalGroupSetting.Name);
            if (current == null)
            {
                context.Add(terminalGroupSetting);
            }
            else
            {
                current.Value = terminalGroupSetting.Value;
                current.ExternalId = terminalGroupSetting.ExternalId;
                current.IsSynchronized = terminalGroupSetting.IsSynchronized;
            }

            await context.SaveChangesAsync();
        }
    }
}
