/*
 * Keeps the plugin's local cache in step with the biometric server on a repeating timer.
 * StartSynchronization fires the first pass at once, and every later tick comes one period after
 * the previous pass began, with the period at least 5 minutes. A pass re-arms the timer and
 * reloads settings. It then runs licenses, controllers, employees, fingerprints, faces, roles and
 * controller storage in that order. Each step builds its own API client from the freshly loaded
 * _settings. An exception in any step ends the pass with one error message, but the timer is
 * already re-armed, so the next pass still runs.
 */
using Biometric.ApiClient;
using Biometric.ApiClient.Models;
using Biometric.Front.Cache;
using Biometric.Front.DTOs;
using Biometric.Front.Settings;
using Resto.Front.Api;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.UI;
using System;
using System.Linq;
using System.Threading;
using System.Windows.Interop;

namespace Biometric.Front.Services
{
    /// <summary>
    /// Owns one timer and the settings snapshot that every step reads; the cache it writes to is
    /// the provider shared through BiometricPlugin.CacheProvider.
    /// </summary>
    public class SynchronizationService : IDisposable
    {
        /// <summary>
        /// Created with infinite due time and period, so nothing runs until StartSynchronization
        /// calls Change.
        /// </summary>
        Timer _syncTimer;
        DataCacheProvider _dataCache;

        /// <summary>
        /// Replaced on every pass by UpdatePluginSettings; the period calculations tolerate null
        /// here by falling back to 5 minutes.
        /// </summary>
        SettingsDTO _settings;        

        #region -----Constructors-----

        public SynchronizationService()
        {
            _dataCache = BiometricPlugin.CacheProvider;
            _settings = SettingsLoader.Instance.Settings;

            // The callback argument is ignored; each tick runs a whole pass on a thread-pool
            // thread.
            _syncTimer = new Timer(TimerTick => ProcessSynchronization());

            PluginContext.Log.Info($"[{nameof(SynchronizationService)}] Configured");
        }

        #endregion

        #region -----Public methods-----

        public void StartSynchronization()
        {
            // Minutes clamped to a minimum of 5: null settings or a value of 3 give 5, while 10
            // stays 10.
            var period = _settings != null && _settings.SyncMinutesCount >= 5 ? _settings.SyncMinutesCount : 5;
            // Converted to milliseconds for Timer.Change, so 5 minutes becomes 300000.
            period *= 60 * 1000;

            // Due time 0 starts the first pass immediately, and later passes follow every period.
            _syncTimer.Change(0, period);
        }

        #endregion -----

        #region Private methods -----Syncronization process-----

        /// <summary>
        /// Runs one full pass, one step after another; the success notice appears only if every
        /// step returns without throwing.
        /// </summary>
        private void ProcessSynchronization()
        {
            try
            {
                PluginContext.Log.Info($"[{nameof(SynchronizationService)}:{nameof(ProcessSynchronization)}] Start synchronization");

                var period = _settings != null && _settings.SyncMinutesCount >= 5 ? _settings.SyncMinutesCount : 5;
                period *= 60 * 1000;
                // Re-arming first schedules the next pass a full period after this one started,
                // and because nothing can throw before it, a failed pass still leaves the timer
                // running. The period uses settings from before the reload below, so a changed
                // interval takes effect from the following pass.
                _syncTimer.Change(period, period);

                // Must come first because every later step builds its API client from _settings.
                UpdatePluginSettings();
                UpdateLicenses();
                SyncControllers();
                SyncEmployes();
                SyncFingerprints();
                SyncFaces();
                SyncRoles();
                // Runs last, after all cache sets have been refreshed.
                UpdateControllerStorage();

                PluginContext.Operations.AddNotificationMessage("Synchronization completed!", Properties.Resources.ProductName, TimeSpan.FromSeconds(60));

                // period / 60 / 1000 turns milliseconds back into minutes for the log; 300000
                // gives 5.
                PluginContext.Log.Info($"[{nameof(SynchronizationService)}:{nameof(ProcessSynchronization)}] Synchronization completed! Next sync in {period / 60 / 1000} minutes");
            }
            catch (Exception e)
            {
                PluginContext.Operations.AddErrorMessage("Synchronization completed with errors!", Properties.Resources.ProductName, TimeSpan.FromSeconds(60));

                PluginContext.Log.Error($"[{nameof(SynchronizationService)}:{nameof(ProcessSynchronization)}] Error: {e}");
            }
        }

        private void UpdatePluginSettings()
        {
            PluginContext.Log.Info($"[{nameof(SynchronizationService)}:{nameof(UpdatePluginSettings)}] Starting update plugin settings");

            // Reloads the SettingsLoader singleton and then takes its new Settings reference, so
            // this service sees the new values.
            SettingsLoader.Instance.LoadSettings();
            _settings = SettingsLoader.Instance.Settings;

            PluginContext.Log.Info($"[{nameof(SynchronizationService)}:{nameof(UpdatePluginSettings)}] Plugin settings succsessfully updated!");
        }

        private void UpdateLicenses()
        {
            // Server address, timeout and credentials all come from the current settings; each
            // step creates its own client this way.
            var apiClient = new BiometricApiClient(new Uri(_settings.ServerAddress), _settings.Timeout, _settings.Login, _settings.Pas);

            // The organization is matched by its ExtId against the configured GuidOrg; if none
            // matches, only an error is logged and the pass continues.
            var organization = apiClient.GetOrganization().FirstOrDefault(o => o.ExtId == _settings.GuidOrg);

            if (organization == null)
            {
                PluginContext.Log.Error($"[{nameof(SynchronizationService)}:{nameof(UpdateLicenses)}] Failed to update Licenses count from iiko! Failed to get organization with external id " + _settings.GuidOrg);
            }
            else
            {
                // Only the license call is guarded: a false result or an exception is logged and
                // swallowed, while an exception from GetOrganization above reaches
                // ProcessSynchronization and ends the pass.
                try
                {
                    var success = apiClient.TryUpdateLicenses(organization.Id);

                    if (success)
                    {
                        PluginContext.Log.Info($"[{nameof(SynchronizationService)}:{nameof(UpdateLicenses)}] Licenses count updated from iiko for organization with id {organization.Id}");
                    }
                    else
                    {
                        PluginContext.Log.Error($"[{nameof(SynchronizationService)}:{nameof(UpdateLicenses)}] Failed to update Licenses count from iiko for organization with id {organization.Id}");
                    }
                }
                catch (Exception)
                {
                    PluginContext.Log.Error($"[{nameof(SynchronizationService)}:{nameof(UpdateLicenses)}] Failed to update Licenses count from iiko for organization with id {organization.Id}");
                }
            }
        }

        private void SyncControllers()
        {
            PluginContext.Log.Info($"[{nameof(SynchronizationService)}:{nameof(SyncControllers)}] Starting update controllers in cache...");
            var apiClient = new BiometricApiClient(new Uri(_settings.ServerAddress), _settings.Timeout, _settings.Login, _settings.Pas);

            // Every controller is fetched, then narrowed below to the configured organization's
            // org unit.
            var controllers = apiClient.GetControllers();

            Organization organization = apiClient.GetOrganization().FirstOrDefault(o => o.ExtId == _settings.GuidOrg);

            if (organization == null)
            {
                PluginContext.Log.Error($"[{nameof(SynchronizationService)}:{nameof(SyncControllers)}] Failed to get organization with external id " + _settings.GuidOrg);
                // Returning here leaves the previously cached devices as they were.
                return;
            }

            // Takes the first org unit whose Org equals the organization's Id; only controllers
            // whose OrgUnit equals that unit's Id are kept.
            OrgUnit orgUint = apiClient.GetOrgUnit().FirstOrDefault(o => o.Org == organization.Id);

            controllers = controllers.Where(c => c.OrgUnit == orgUint.Id).ToList();

            PluginContext.Log.Info($"[{nameof(SynchronizationService)}:{nameof(SyncControllers)}] Collected {controllers?.Count} controllers");
            _dataCache.SetDevices(controllers != null ? controllers.ToList() : null);
            PluginContext.Log.Info($"[{nameof(SynchronizationService)}:{nameof(SyncControllers)}] Controllers succsessfully pushed to cache!");
        }

        private void SyncEmployes()
        {
            PluginContext.Log.Info($"[{nameof(SynchronizationService)}:{nameof(SyncEmployes)}] Starting update employees in cache...");
            var apiClient = new BiometricApiClient(new Uri(_settings.ServerAddress), _settings.Timeout, _settings.Login, _settings.Pas);

            // Entries flagged IsDeleted are kept and cached with the rest; the log reports how
            // many there are.
            var employees = apiClient.GetEmployee(true);

            PluginContext.Log.Info($"[{nameof(SynchronizationService)}:{nameof(SyncEmployes)}] Collected {employees?.Count} employees, include {employees.Where(e => e.IsDeleted).Count()} deleted");
            _dataCache.SetEmployees(employees != null ? employees.ToList() : null);
            PluginContext.Log.Info($"[{nameof(SynchronizationService)}:{nameof(SyncEmployes)}] Employees succsessfully pushed to cache!");
        }

        private void SyncFingerprints()
        {
            // Skipped whenever a face scanner mode is on, leaving any cached fingerprints
            // unchanged.
            if (Properties.Settings.Default.FaceScannerMain || Properties.Settings.Default.FaceScannerTimeControl)
                return;

            PluginContext.Log.Info($"[{nameof(SynchronizationService)}:{nameof(SyncFingerprints)}] Starting update fingerprints in cache...");
            var apiClient = new BiometricApiClient(new Uri(_settings.ServerAddress), _settings.Timeout, _settings.Login, _settings.Pas);

            var fingerprints = apiClient.GetFingerprint(true);

            PluginContext.Log.Info($"[{nameof(SynchronizationService)}:{nameof(SyncFingerprints)}] Collected {fingerprints?.Count} fingerprints, include {fingerprints.Where(f => f.IsDeleted).Count()} deleted");
            _dataCache.SetFingers(fingerprints != null ? fingerprints.ToList() : null);
            PluginContext.Log.Info($"[{nameof(SynchronizationService)}:{nameof(SyncFingerprints)}] Fingerprints succsessfully pushed to cache!");
        }

        private void SyncFaces()
        {
            // Skipped when FingerMain, TimeControl or MultiControl is on, leaving any cached faces
            // unchanged.
            if (Properties.Settings.Default.FingerMain || Properties.Settings.Default.TimeControl || Properties.Settings.Default.MultiControl)
                return;

            PluginContext.Log.Info($"[{nameof(SynchronizationService)}:{nameof(SyncFaces)}] Starting update faces in cache...");
            var apiClient = new BiometricApiClient(new Uri(_settings.ServerAddress), _settings.Timeout, _settings.Login, _settings.Pas);

            // Deleted faces are counted in the log and cached along with active ones.
            var faces = apiClient.GetFace(null, true);

            PluginContext.Log.Info($"[{nameof(SynchronizationService)}:{nameof(SyncFaces)}] Collected {faces?.Count} faces, include {faces.Where(f => f.IsDeleted).Count()} deleted");
            _dataCache.SetFaces(faces != null ? faces.ToList() : null);
            PluginContext.Log.Info($"[{nameof(SynchronizationService)}:{nameof(SyncFaces)}] Faces succsessfully pushed to cache!");
        }

        private void SyncRoles()
        {
            PluginContext.Log.Info($"[{nameof(SynchronizationService)}:{nameof(SyncRoles)}] Starting update roles in cache...");
            var apiClient = new BiometricApiClient(new Uri(_settings.ServerAddress), _settings.Timeout, _settings.Login, _settings.Pas);

            // These cached role models are what TimeControlService matches employee roles against.
            var roles = apiClient.GetRoles(false);

            PluginContext.Log.Info($"[{nameof(SynchronizationService)}:{nameof(SyncRoles)}] Collected {roles?.Count} roles");
            _dataCache.SetRoles(roles != null ? roles.ToList() : null);
            PluginContext.Log.Info($"[{nameof(SynchronizationService)}:{nameof(SyncRoles)}] Roles succsessfully pushed to cache!");
        }

        /// <summary>
        /// Public, so it can also be called outside a timer pass; it delegates to the plugin-wide
        /// controller management service.
        /// </summary>
        public void UpdateControllerStorage()
        {
            BiometricPlugin.ControllerManagementService.TrySynchronize();
        }

        #endregion Syncronization process

        #region Dispose -----

        public void Dispose()
        {
            // Disposing the timer stops further ticks; it does not wait for a pass already
            // running.
            _syncTimer.Dispose();

            PluginContext.Log.Info($"[{nameof(SynchronizationService)}] Disposed");
        }

        #endregion
    }
}
