/*
 * Declares how one terminal group setting is pushed to the server.
 */
using Biometric.Core.Enums;
using Biometric.Core.Models;
using System.Threading.Tasks;

namespace Biometric.Application.Interfaces
{
    public interface ITerminalGroupSettingsSender
    {
        public Task PostOrPatchAsync(TerminalGroupSetting setting);
    }
}
