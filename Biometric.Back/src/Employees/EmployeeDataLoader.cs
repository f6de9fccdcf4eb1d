/*
 * Keeps one shared in-memory copy of the employees, fingerprints and faces held by the biometric
 * server, and once, at creation, pushes card-number changes from the local user base back to that
 * server. The first access to Instance builds the API client from SettingsLoader and fills the
 * three lists through UpdateAll. Only after that does it start a background task running
 * RefreshEmployeesCard, which walks the freshly loaded Employees list. Callers can later reload
 * the lists with UpdateAll, but the card sync runs only from the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Biometric.ApiClient;
using Biometric.ApiClient.Models;
using Biometric.Back.Settings;
using Resto.Data;
using Resto.Framework.Data;

namespace Biometric.Back.Employees
{
    class EmployeeDataLoader
    {
        private static EmployeeDataLoader _instance;
        private static BiometricApiClient _apiClient;
        /// <summary>
        /// Set by UpdateAll. Each list stays null until its first successful load.
        /// </summary>
        public List<Employee> Employees { get; private set; }
        public List<FingerprintModel> Fingers { get; private set; }
        public List<FaceModel> Faces { get; private set; }

        public static EmployeeDataLoader Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new EmployeeDataLoader();
                return _instance;
            }
        }

        private EmployeeDataLoader()
        {
            {
                _apiClient = new BiometricApiClient(
                    SettingsLoader.Instance.ServerAddress,
                    SettingsLoader.Instance.Timeout,
                    SettingsLoader.Instance.Login, 
                    SettingsLoader.Instance.Pas);

                var token = BiometricPlugin.CancelTokenSource.Token;
                // The task is created unstarted so that UpdateAll can fill Employees first. If the
                // token is already cancelled, the task is created in the cancelled state and Start
                // throws; the catch below logs that.
                Task t = new Task(() => RefreshEmployeesCard(token), token);
                UpdateAll();
                try
                {
                    t.Start();
                }
                catch(Exception ex)
                {
                    NLogger.Log.Error($"[EmployeeDataLoader:RefreshEmployeesCard] Error: {ex}");
                }
            }
        }

        public void UpdateAll()
        {
            // The lists are loaded one after another. An exception stops at the failing call:
            // lists assigned before it hold fresh data, the rest keep their old values, and the
            // error is only logged.
            try
            {
                this.Employees = _apiClient.GetEmployee(true);
                NLogger.Log.Info($"[EmployeeDataLoader:UpdateAll] Collected {this.Employees.Count} employees from biometric server");
                Fingers = _apiClient.GetFingerprint(true);
                NLogger.Log.Info($"[EmployeeDataLoader:UpdateAll] Collected {Fingers.Count} fingers from biometric server");
                Faces = _apiClient.GetFace(null, true);
                NLogger.Log.Info($"[EmployeeDataLoader:UpdateAll] Collected {Faces.Count} faces from biometric server");

            }
            catch (Exception err)
            {
                NLogger.Log.Error($"[EmployeeDataLoader:UpdateAll] Error: {err}");
            }
        }

        /// <summary>
        /// Второй поток. Корректирует номера карт сотрудников в базе АСУ(если они изменились).
        /// </summary>
        private void RefreshEmployeesCard(CancellationToken cancellationToken)
        {
            NLogger.Log.Info($"[EmployeeDataLoader:RefreshEmployeesCard] Task with id {Task.CurrentId} started (new)!");
            // Only local users that are not deleted, are flagged as employees, are not plugin
            // users and have a non-empty Code are considered.
            var employees = EntityManager.INSTANCE.GetAll<User>().Where(u => !u.Deleted && u.Employee && !u.PluginUser && u.Code != string.Empty);
            // Materialised once so that the per-employee lookups below do not re-run the query.
            var iikoEmployees = employees.ToList();
            foreach (var employee in Employees)
            {
                var iikoEmployee = iikoEmployees.FirstOrDefault(u => u.Id == employee.ExtId);
                // A server employee matches a local user whose Id equals its ExtId. Unmatched
                // employees, and those whose card already equals the local slip, are skipped, so
                // only changed cards cause a request.
                if (iikoEmployee == null || employee.Card == iikoEmployee.AuthCard.Slip) continue;

                // The patch body copies the server's own fields and replaces only Card with the
                // local slip.
                var employeeData = new Employee
                {
                    Id = employee.Id,
                    Org = employee.Org,
                    Card = iikoEmployee.AuthCard.Slip,
                    ExtId = employee.ExtId,
                    DefaultUnitId = employee.DefaultUnitId,
                    AllowedUnits = employee.AllowedUnits,
                    AllowedZones = employee.AllowedZones
                };

                var result = _apiClient.TryPatchEmployee(employee.Id, employeeData);

                // TryPatchEmployee reports the outcome as a bool. Either way it is logged and the
                // loop moves on.
                if (result)
                {
                    NLogger.Log.Info($"[EmployeeDataLoader:RefreshEmployeesCard] Employee {iikoEmployee.NameLocal} with card {iikoEmployee.AuthCard.Slip} was updated.");
                }
                else
                {
                    NLogger.Log.Error($"[EmployeeDataLoader:RefreshEmployeesCard] Failed to update employee {iikoEmployee.NameLocal} with card {iikoEmployee.AuthCard.Slip}!");
                }
            }
            NLogger.Log.Info($"RefreshEmployeesCard: Task with id {Task.CurrentId} ended!");
        }
    }
}
