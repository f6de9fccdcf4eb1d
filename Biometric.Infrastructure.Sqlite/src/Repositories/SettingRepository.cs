/*
 * Reads and writes named settings. Every call creates a fresh context from the factory. Lookups
 * are untracked and throw `NotFoundException` when no setting has the name. `Save` treats `Name`,
 * not `Id`, as the key, updating the matching row or inserting a copy.
 */
using Biometric.Core.Enums;
using Biometric.Core.Exceptions;
using Biometric.Core.Interfaces.Repositories;
using Biometric.Core.Models;
using Microsoft.EntityFrameworkCore;

namespace Biometric.Infrastructure.Sqlite.Repositories;

internal class SettingRepository : ISettingRepository
{
    private readonly IDbContextFactory<ApplicationContext> _contextFactory;
    public SettingRepository(IDbContextFactory<ApplicationContext> contextFactory)
    {
        _contextFactory = contextFactory;
    }

    public Setting GetSettingByName(SettingName name)
    {
        var context = _contextFactory.CreateDbContext();
        // The enum is matched by its name text, so `SettingName.CurrentTerminalId` finds the row
        // whose `Name` is "CurrentTerminalId".
        var setting = context.Settings.AsNoTracking().FirstOrDefault(s => s.Name == name.ToString());
        if (setting == null)
            throw new NotFoundException(nameof(Setting), name);
        return setting;
    }

    public Setting GetSettingByName(string name)
    {
        var context = _contextFactory.CreateDbContext();
        var setting = context.Settings.AsNoTracking().FirstOrDefault(s => s.Name == name);
        if (setting == null)
            throw new NotFoundException(nameof(Setting), name);
        return setting;
    }

    public IReadOnlyList<Setting> GetAllSettings()
    {
        var context = _contextFactory.CreateDbContext();
        return context.Settings.AsNoTracking().ToList().AsReadOnly();
    }

    public void Save(Setting setting)
    {
        var context = _contextFactory.CreateDbContext();
        // The upsert is keyed on `Name`. Two settings with different `Id` values but the same
        // `Name` resolve to the same row.
        var existingSetting = context.Settings.FirstOrDefault(s => s.Name == setting.Name.ToString());
        if (existingSetting == null)
        {
            // A new entity is built from the fields rather than adding the caller's object.
            existingSetting = new()
            {
                Name = setting.Name,
                Value = setting.Value,
                Id = setting.Id,
                InternalId = setting.InternalId,
                Source = setting.Source
            };
            context.Settings.Add(existingSetting);
        }
        else
        {
            // On update, `Value`, `Id` and `Source` are replaced, while `Name` and `InternalId`
            // keep their stored values.
            existingSetting.Value = setting.Value;
            existingSetting.Id = setting.Id;
            existingSetting.Source = setting.Source;
        }
        context.SaveChanges();
    }
}
