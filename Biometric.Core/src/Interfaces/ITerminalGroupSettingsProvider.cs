/*
 * Asynchronous contract for fetching a terminal group setting by name and updating one.
 */
using Biometric.Core.Models;

namespace Biometric.Core.Interfaces
{
    public interface ITerminalGroupSettingsProvider
    {
        Task UpdateSetting(TerminalGroupSetting setting);
        Task<TerminalGroupSetting> GetSettingByNameAsync(string name);
    }
}
