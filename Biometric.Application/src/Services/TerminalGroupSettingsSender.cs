/*
 * Pushes one terminal group setting to the server, inside the settings group whose id is stored in
 * the SettingsGroupId setting. A setting without an external id is created on the server and takes
 * the returned id, while one that already has an id is patched. After either call succeeds, the
 * setting is marked synchronized and saved locally.
 */
using Biometric.ApiClient;
using Biometric.ApiClient.Models.OrgStructure;
using Biometric.Application.Interfaces;
using Biometric.Core.Exceptions;
using Biometric.Core.Interfaces.Repositories;
using Biometric.Core.Models;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;

namespace Biometric.Application.Services
{
    public class TerminalGroupSettingsSender : ITerminalGroupSettingsSender
    {
        private readonly ILogger<TerminalGroupSettingsSender> _logger;
        private readonly IClient _client;
        private readonly ITerminalGroupSettingsRepository _repository;

        public TerminalGroupSettingsSender(ILogger<TerminalGroupSettingsSender> logger, IClient client, ITerminalGroupSettingsRepository repository)
        {
            _logger = logger;
            _client = client;
            _repository = repository;
        }

        public async Task PostOrPatchAsync(TerminalGroupSetting setting)
        {
            var settingsGroupIdSetting = await _repository.GetTerminalGroupSettingByName("SettingsGroupId");

            // These checks run before the try, so a missing SettingsGroupId throws
            // NotFoundException and a non-numeric value throws FormatException to the caller
            // instead of being logged.
            if (settingsGroupIdSetting == null)
            {
                throw new NotFoundException($"{nameof(TerminalGroupSetting)}", "SettingsGroupId");
            }

            int settingsGroupId = int.Parse(settingsGroupIdSetting.Value);
            try
            {
                // ExternalId 0 means the server has no copy yet; storing the returned id makes
                // later edits of the setting take the patch branch.
                if (setting.ExternalId == 0)
                {
                    var result = await _client.PostTerminalGroupSettingsAsync(new TerminalGroupSettingItemModel() { Name = setting.Name, Value = setting.Value, GroupSetting = settingsGroupId });
                    setting.ExternalId = result.Id;
                    setting.IsSynchronized = true;
                    await _repository.Save(setting);
                }
                else
                {
                    await _client.PatchTerminalGroupSettingsAsync(new TerminalGroupSettingItemModel() { Id = setting.ExternalId, Name = setting.Name, Value = setting.Value, GroupSetting = settingsGroupId });
                    setting.IsSynchronized = true;
                    await _repository.Save(setting);
                }

                _logger.LogInformation($"Setting {setting.Name} with value {setting.Value} was pushed to biometric server");
            }
            catch (Exception e)
            {
                _logger.LogError(e, $"Failed to push setting {setting.Name} with value {setting.Value} to biometric server");
            }
        } 

    }
}
