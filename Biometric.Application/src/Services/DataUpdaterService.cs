/*
 * Runs one full synchronization in a fixed order: it pushes local attendances, then downloads
 * access rights, roles, employees, biometrics, controllers, attendances and terminal data, then
 * stores organisation settings and finally publishes a notification. Later steps depend on earlier
 * ones because the mapper links each entity to those mapped before it. UpdateTerminalData and
 * UpdateTerminalGroupSettings can also be called alone, and each also runs the steps after it. An
 * exception at any step stops the run, so the update time and the notification are written only by
 * a run that completes.
 */
using Biometric.ApiClient;
using Biometric.Application.Core.Mapping;
using Biometric.Application.Interfaces;
using Biometric.Core;
using Biometric.Core.Interfaces;
using Biometric.Core.Interfaces.Repositories;
using Biometric.Core.Models;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Biometric.Application.Services
{
    /// <summary>
    /// Pushes the attendances not yet pushed, downloads the organisation's data from the Biometric server
    /// into the local store, then announces that the synchronization has completed.
    /// </summary>
    public class DataUpdaterService
    {
        private readonly ILogger<DataUpdaterService> _logger;
        private readonly IClient _client;
        private readonly Mapper _mapper;
        private readonly ISettingsProvider _settingsProvider;
        private readonly IAccessRightRepository _accessRightRepository;
        private readonly IRoleRepository _roleRepository;
        private readonly IEmployeeRepository _employeeRepository;
        private readonly IControllerRepository _controllerRepository;
        private readonly IAttendanceRepository _attendanceRepository;
        private readonly IOrganizationRepository _organizationRepository;
        private readonly ITerminalGroupSettingsRepository _terminalGroupSettingsRepository;
        private readonly IPublisher _publisher;
        private readonly IAttendanceUpdateService _attendanceUpdateService;

        public DataUpdaterService(ILogger<DataUpdaterService> logger, IClient client, Mapper mapper, ISettingsProvider settingsProvider,
            IAccessRightRepository accessRightRepository, IRoleRepository roleRepository, IEmployeeRepository employeeRepository,
            IControllerRepository controllerRepository, IAttendanceRepository attendanceRepository,
            IOrganizationRepository organizationRepository, ITerminalGroupSettingsRepository terminalGroupSettingsRepository, IPublisher publisher,
            IAttendanceUpdateService attendanceUpdateService)
        {
            _logger = logger;
            _client = client;
            _mapper = mapper;
            _settingsProvider = settingsProvider;
            _accessRightRepository = accessRightRepository;
            _roleRepository = roleRepository;
            _employeeRepository = employeeRepository;
            _controllerRepository = controllerRepository;
            _attendanceRepository = attendanceRepository;
            _organizationRepository = organizationRepository;
            _terminalGroupSettingsRepository = terminalGroupSettingsRepository;
            _publisher = publisher;
            _attendanceUpdateService = attendanceUpdateService;
        }

        /// <summary>
        /// includeDeleted also brings the records deleted on the server, so that their deletion reaches
        /// the local store.
        /// </summary>
        public async Task UpdateData(bool includeDeleted)
        {
            _logger.LogInformation("Data update started");

            // The download leaves a stored attendance not yet pushed untouched, so these go first.
            foreach (var attendance in _attendanceRepository.GetAllAttendances().Where(a => !a.IsPushedToAcs))
                await _attendanceUpdateService.PostOrPatchAttendanceAsync(attendance);

            // Access rights come first because the role mapping takes the mapped access rights as
            // input, and roles come before employees because the employee mapping takes the roles.
            var accessRights = _mapper.Map(await _client.GetAccessRightsAsync());
            accessRights.ForEach(_accessRightRepository.Save);
            var roles = _mapper.Map(await _client.GetRolesAsync(includeDeleted), accessRights);
            roles.ForEach(_roleRepository.Save);
            _mapper.Map(await _client.GetEmployeesAsync(includeDeleted), roles).ForEach(_employeeRepository.Save);

            // Fingerprints and faces are saved through their employee, so they run after the
            // employees are stored.
            foreach (var fingerprint in _mapper.Map(await _client.GetFingerprintsAsync(includeDeleted)))
                await _employeeRepository.SaveFingerprintByEmployee(fingerprint);
            foreach (var face in _mapper.Map(await _client.GetFacesAsync(includeDeleted)))
                await _employeeRepository.SaveFaceByEmployee(face);

            // Controllers are mapped with an empty second collection, unlike roles and employees,
            // which get the entities mapped before them.
            foreach (var controller in _mapper.Map(await _client.GetControllersAsync(includeDeleted), []))
                _controllerRepository.Save(controller);

            // Attendances arrive as a stream and each one is stored against its employee by
            // external id. The Employee carries only its ExternalId and the Role only its Id, and
            // a null role id leaves Role null. Each is marked as pushed, so the pending-push
            // filter at the start of the next run skips it.
            await foreach (var attendance in _client.GetAttendancesPartialAsync(includeDeleted))
                await _attendanceRepository.SaveAttendanceByEmployeeExternalId(new Attendance
                {
                    Id = attendance.Id,
                    Employee = new Employee { ExternalId = attendance.Employee },
                    Role = attendance.Role is int roleId ? new Role { Id = roleId } : null,
                    OpenTime = attendance.Opened,
                    CloseTime = attendance.Closed,
                    IsDeleted = attendance.IsDeleted,
                    IsPushedToAcs = true,
                    Pmid = attendance.Pmid
                });

            // Terminal data, including this terminal's group settings, is refreshed before the
            // organisation settings are stored.
            await UpdateTerminalData(includeDeleted);

            var organizationSettings = await _client.GetOrganizationSettingsAsync();
            // A null settings list counts as empty, and every setting is tagged with the
            // organisation source before the provider stores it.
            foreach (var setting in _mapper.Map(organizationSettings.Settings ?? []))
            {
                setting.Source = SettingSource.Organization;
                await _settingsProvider.UpdateSetting(setting);
            }
            // The settings group id and revision are written only after every setting is stored,
            // so a failure part-way keeps the old revision.
            _settingsProvider.SettingsGroupId = organizationSettings.Id;
            _settingsProvider.SettingsRevision = organizationSettings.Revision;
            // This is local time from DateTime.Now, not UTC.
            _settingsProvider.LastDbDataUpdateTime = DateTime.Now;

            _logger.LogInformation("Data update completed");
            // Publishing comes last, so handlers see a fully updated store.
            await _publisher.Publish(new DataSynchronizationCompletedNotification());
        }

        /// <summary>
        /// Downloads the organisation, its terminal groups and their terminals into the local store, then the
        /// settings of this terminal's group once it is chosen.
        /// </summary>
        public async Task UpdateTerminalData(bool includeDeleted = false)
        {
            // Null text fields of an organisation are stored as empty strings; Code, TimeZone and
            // the ids are stored as received.
            await foreach (var organization in _client.GetOrganizationsPartialAsync())
                await _organizationRepository.SaveOrganizationAsync(new Organization
                {
                    Id = organization.Id, Name = organization.Name ?? "", Uuid = organization.Uuid ?? "", ExtId = organization.ExtId ?? "",
                    IsActive = organization.IsActive, Code = organization.Code, TimeZone = organization.TimeZone,
                    NetworkId = organization.NetworkId, NetworkName = organization.NetworkName ?? "", UserId = organization.UserId
                });
            // Groups honour includeDeleted, so deleted groups come down with IsDeleted set instead
            // of being left stale.
            await foreach (var group in _client.GetTreminalGroupsAsync(includeDeleted))
                await _organizationRepository.SaveTerminalGroupAsync(new TerminalGroup
                {
                    Id = group.Id, Name = group.Name, ExternalId = group.Uuid, IsActive = group.Active, IsDeleted = group.IsDeleted
                });
            // Groups are read back from the store after saving, so each terminal links to a stored
            // group. A terminal whose group id matches none gets a null group.
            var groups = await _organizationRepository.GetAllTerminalGroupsAsync();
            // Terminals are fetched without any deleted flag, whatever includeDeleted is.
            await foreach (var terminal in _client.GetTerminalsAsync())
                await _organizationRepository.SaveTerminalAsync(new Terminal
                {
                    Id = terminal.Id, Address = terminal.Ip, Port = terminal.Port, IsMain = terminal.IsMain, ExternalId = terminal.Uuid,
                    IsDeleted = terminal.IsDeleted, TerminalGroup = groups.FirstOrDefault(g => g.Id == terminal.Group)
                });
            await UpdateTerminalGroupSettings();
        }

        /// <summary>
        /// Downloads the settings of this terminal's group, with their settings group id and revision.
        /// </summary>
        public async Task UpdateTerminalGroupSettings()
        {
            // Nothing is stored when no terminal group is chosen or the server returns no settings
            // for it. For example, group 7 answered with Id 3 and Revision 12 stores "3" and "12"
            // under the settings group id and revision names.
            if (_settingsProvider.CurrnetTerminalGroupId is not int groupId || await _client.GetTerminalGroupSettingsAsync(groupId) is not { } groupSettings)
                return;
            await _terminalGroupSettingsRepository.Save(new TerminalGroupSetting { Name = TerminalGroupSetting.SettingsGroupId, Value = groupSettings.Id.ToString(), IsSynchronized = true });
            await _terminalGroupSettingsRepository.Save(new TerminalGroupSetting { Name = TerminalGroupSetting.Revision, Value = groupSettings.Revision.ToString(), IsSynchronized = true });
            // A null settings list counts as empty, and each setting keeps its server id as
            // ExternalId.
            foreach (var setting in groupSettings.Settings ?? [])
                await _terminalGroupSettingsRepository.Save(new TerminalGroupSetting { ExternalId = setting.Id, Name = setting.Name, Value = setting.Value, IsSynchronized = true });
        }
    }
}
