/*
 * Asynchronous storage contract for terminal group settings: list every stored setting, save one,
 * or look one up by name.
 */
using Biometric.Core.Models;

namespace Biometric.Core.Interfaces.Repositories
{
    public interface ITerminalGroupSettingsRepository
    {
        Task<IReadOnlyList<TerminalGroupSetting>> GetAllSettings();
        Task Save(TerminalGroupSetting terminalGroupSetting);
        Task<TerminalGroupSetting> GetTerminalGroupSettingByName(string name);
    }
}
