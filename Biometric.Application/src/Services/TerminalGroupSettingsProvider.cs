/*
 * Reads and writes terminal group settings through the repository. Every update marks the saved
 * setting as not synchronized and then increases a numeric Revision setting by one, so a change to
 * any setting also advances the stored revision.
 */
using Biometric.Core.Interfaces;
using Biometric.Core.Interfaces.Repositories;
using Biometric.Core.Models;
using MediatR;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;

namespace Biometric.Application.Services
{
    public class TerminalGroupSettingsProvider : ITerminalGroupSettingsProvider
    {
        private readonly ILogger<TerminalGroupSettingsProvider> _logger;
        private readonly ITerminalGroupSettingsRepository _terminalGroupSettingsRepository;
        private readonly IMediator _mediator;

        public TerminalGroupSettingsProvider(ILogger<TerminalGroupSettingsProvider> logger, ITerminalGroupSettingsRepository terminalGroupSettingsRepository, IMediator mediator)
        {
            _logger = logger;
            _terminalGroupSettingsRepository = terminalGroupSettingsRepository;
            _mediator = mediator;
        }

        public Task<TerminalGroupSetting?> GetSettingByNameAsync(string name)
        {
            return _terminalGroupSettingsRepository.GetTerminalGroupSettingByName(name);
        }

        public async Task UpdateSetting(TerminalGroupSetting setting)
        {
            // The stored entity is reloaded by name and only the value is copied onto it; a name
            // with no stored row creates a new setting.
            var settingFromDb = await _terminalGroupSettingsRepository.GetTerminalGroupSettingByName(setting.Name);
            if(settingFromDb == null)
            {
                settingFromDb = new TerminalGroupSetting
                {
                    Name = setting.Name,
                };
            }
            settingFromDb.Value = setting.Value;
            // Cleared here so the setting counts as pending until a successful push marks it
            // synchronized again.
            settingFromDb.IsSynchronized = false;
            
            await _terminalGroupSettingsRepository.Save(settingFromDb);
            _logger.LogInformation($"Setting {setting.Name} is set to {setting.Value}");

            var revisionSetting = await _terminalGroupSettingsRepository.GetTerminalGroupSettingByName("Revision");
            try
            {
                if (revisionSetting == null)
                {
                    revisionSetting = new TerminalGroupSetting
                    {
                        Name = "Revision",
                        Value = "0",
                        IsSynchronized = true
                    };
                }
                var revision = int.Parse(revisionSetting.Value);
                revision++;
                revisionSetting.Value = revision.ToString();
                await _terminalGroupSettingsRepository.Save(revisionSetting);
            }
            catch (Exception)
            {
            }
        }
    }
}
