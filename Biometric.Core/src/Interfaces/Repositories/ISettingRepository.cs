/*
 * Contract for Setting records, looked up by the SettingName enum or by a plain string name,
 * listed and saved.
 */
using Biometric.Core.Enums;
using Biometric.Core.Models;

namespace Biometric.Core.Interfaces.Repositories;

public interface ISettingRepository
{
    Setting GetSettingByName(SettingName name);
    Setting GetSettingByName(string name);
    IReadOnlyList<Setting> GetAllSettings();
    void Save(Setting setting);
}
