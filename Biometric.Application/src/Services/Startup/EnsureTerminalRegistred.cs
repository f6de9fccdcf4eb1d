/*
 * Startup step that makes sure this device has a terminal group and a terminal record. After the
 * initial login has succeeded, it picks a terminal group if none is stored and then loads the
 * current group. If no terminal id is stored, it registers a new terminal with the server, saves
 * that terminal locally and stores its id in settings. IsIntitilized is set only when every step
 * completes, so a call that returns early or throws can be repeated, while any call after success
 * does nothing.
 */
using Biometric.Application.Interfaces;
using Biometric.Core.Enums;
using Biometric.Core.Events;
using Biometric.Core.Interfaces;
using Biometric.Core.Interfaces.Repositories;
using Biometric.Core.Services;

using Microsoft.Extensions.Logging;

using System;
using System.Linq;
using System.Threading.Tasks;


using Biometric.ApiClient;
using Biometric.ApiClient.Models.OrgStructure;
using Biometric.Core.Models;
using Biometric.Core.Exceptions;

namespace Biometric.Application.Services.Startup
{
    public class EnsureTerminalRegistred : IStartupService
    {
        private readonly ILogger<EnsureTerminalRegistred> _logger;
        private readonly IOrganizationRepository _organizationRepository;
        private readonly ISettingsProvider _settingsProvider;
        private readonly IClient _client;

        public int Priority => 0;

        public bool IsIntitilized { get; private set; }

        public EnsureTerminalRegistred(
            ILogger<EnsureTerminalRegistred> logger,
            IOrganizationRepository organizationRepository,
            ISettingsProvider settingsProvider,
            IClient client)
        {
            _logger = logger;
            _organizationRepository = organizationRepository;
            _settingsProvider = settingsProvider;
            _client = client;
            IsIntitilized = false;
        }

        /// <summary>
        /// Runs after first synchronization
        /// Registers terminal in terminal group
        /// </summary>
        /// <exception cref="Exception">No terminal groups or no current terminal group were found in synchronized data.</exception>
        public async Task ExecuteAsync()
        {
            // Returning here leaves IsIntitilized false, so a later call made after login performs
            // the full registration.
            if (!_settingsProvider.IsSuccessfulInitialLogin)
            {
                _logger.LogInformation("Not logged in yet");
                return;
            }

            if (IsIntitilized == true)
            {
                _logger.LogInformation("Already initialized");
                return;
            }

            int? currentTerminalGroupId = null;
            try
            {
                // A NotFoundException from the getter is treated the same as an unset id.
                currentTerminalGroupId = _settingsProvider.CurrnetTerminalGroupId; 
            }
            catch (NotFoundException e)
            {
                _logger.LogWarning(e, "Failed to get current terminal group id: ");
            }

            if (currentTerminalGroupId == null)
            {
                _logger.LogInformation("CurrnetTerminalGroupId is not selected");

                var terminalGroups = await _organizationRepository.GetAllTerminalGroupsAsync();
                if (terminalGroups == null || terminalGroups.Count == 0)
                    throw new Exception("No terminal groups were found");
                // First throws InvalidOperationException if groups exist but none is active, and
                // that exception is not caught here, so it reaches the caller.
                currentTerminalGroupId = terminalGroups.First(t => t.IsActive == true).Id;
                // The chosen id is persisted, so later runs skip this selection.
                _settingsProvider.CurrnetTerminalGroupId = currentTerminalGroupId;
                _logger.LogInformation("CurrnetTerminalGroupId is set to {id}", currentTerminalGroupId);
            }

            // Throws if the repository returns no current group, which leaves the step
            // uninitialized.
            var currentTerminalGroup = await _organizationRepository.GetCurrentTerminalGroupAsync();
            if(currentTerminalGroup == null)
                throw new Exception("Current terminal group not found");

            int? currentTerminalId = null;
            try
            {
               currentTerminalId = _settingsProvider.CurrnetTerminalId;
            }
            catch (NotFoundException e)
            {

                _logger.LogWarning(e, "Failed to get current terminal id: ");
            }
            if (currentTerminalId == null)
            {
                _logger.LogInformation("CurrnetTerminalId is not selected");
                // The new terminal becomes the main one only when the group has no main terminal
                // yet. For example, a group whose terminals are all non-main gets this terminal
                // posted with IsMain true.
                var isExistsMainTerminal = currentTerminalGroup!.Terminals.Any(t => t.IsMain);
                
               // The server assigns the id and Uuid, and the locally saved terminal takes the
               // returned values rather than the ones that were sent.
               var postedTerminal = await _client.PostTerminalAsync(
                   new TerminalModel 
                    {
                        Ip = _settingsProvider.ControllerListenerIp,
                        Port = _settingsProvider.ControllerListenerPort,
                        IsMain = !isExistsMainTerminal,
                        Group = currentTerminalGroup.Id,
                        IsDeleted = false,
                        MachineId = null
                   });
                var terminalToSave = new Terminal()
                {
                    Address = postedTerminal.Ip,
                    Port = postedTerminal.Port,
                    Id = postedTerminal.Id,
                    IsMain = postedTerminal.IsMain,
                    TerminalGroup = currentTerminalGroup,
                    IsDeleted = false,
                    ExternalId = postedTerminal.Uuid
                };
                await _organizationRepository.SaveTerminalAsync(terminalToSave);
                // The id is stored only after the local save succeeds, so a failed save leaves the
                // id unset and the next run posts a terminal again.
                _settingsProvider.CurrnetTerminalId = terminalToSave.Id;
                _logger.LogInformation("CurrnetTerminalId is set to {id}", terminalToSave.Id);

            }

            IsIntitilized = true;
        }
    }
}
