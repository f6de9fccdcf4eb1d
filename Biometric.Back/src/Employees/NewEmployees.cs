/*
 * Wraps a local user together with the matching employee record from the biometric server, so the
 * grid can show server state and drive fingerprint registration and deletion. The static
 * constructor builds one shared API client, reloads the server data cache and checks the server
 * chain; each instance then finds its server employee by the user's Id and keeps the card in step
 * with the user's auth card. DepartmentEmployees builds the grid's user lists. A static user list
 * is set by the no-preference constructor, extended by each department constructor and read by the
 * "All" constructor, so that order of construction is required.
 */
using Biometric.ApiClient;
using Biometric.ApiClient.Models;
using Biometric.Back.BioWpf;
using Biometric.Back.Helpers;
using Biometric.Back.Properties;
using Biometric.Back.Settings;
using Resto.Data;
using Resto.Framework.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows.Forms;

namespace Biometric.Back.Employees
{
    public class NewEmployee
    {
        public static BioControlWpf dialog { get; set; }

        private static BiometricApiClient _apiClient;
        protected DataGridView _grid;
        private Employee _employee;
        private User _user;
        private string _name;
        /// <summary>
        /// True when the cached fingerprints include a live one owned by this employee; recomputed
        /// on every read from the loader's current list.
        /// </summary>
        public bool IsOnServer
        {
            get
            {
                return EmployeeDataLoader.Instance.Fingers.Exists(e => !e.IsDeleted && e.Owner == _employee.Id);
            }
        }

        public string Card
        {
            get
            {
                return _employee.Card;
            }
        }

        public Guid Department
        {
            get
            {
                return _user.PreferredDepartment?.Id ?? Guid.Empty;
            }
        }

        /// <summary>
        /// Runs once before the first NewEmployee is used. If building the client fails, the cache
        /// reload and server check are skipped.
        /// </summary>
        static NewEmployee()
        {

            try
            {
                _apiClient = new BiometricApiClient(SettingsLoader.Instance.ServerAddress, SettingsLoader.Instance.Timeout,
                    SettingsLoader.Instance.Login, SettingsLoader.Instance.Pas);
            }
            catch (NullReferenceException e)
            {
                NLogger.Log.Error($"Failed to create biometric {nameof(BiometricApiClient)}: {e}");
                MessageBox.Show(Resources.FailApi, Resources.ProductName);
                return;
            }

            EmployeeDataLoader.Instance.UpdateAll();
            
            if (!Helper.CheckServerIiko(SettingsLoader.Instance.Chain))
            {
                BiometricPlugin.NotificationService.Notify(Resources.IikoServerError);
            }
        }

        /// <summary>
        /// Matches the user to a server employee by Id, or creates a local Employee with the user's
        /// card that is not sent to the server. Errors are logged, and the name may then remain
        /// unset.
        /// </summary>
        public NewEmployee(User user)
        {
            _user = user;
            try
            {
                // Another live server employee holding this user's card means the cache may be
                // stale, so it is reloaded before matching.
                var newCandidate = EmployeeDataLoader.Instance.Employees.Any(e => !e.IsDeleted && e.Card == user.AuthCard?.Slip && e.ExtId != user.Id);
                if (newCandidate)
                {
                    EmployeeDataLoader.Instance.UpdateAll();
                }

                _employee = EmployeeDataLoader.Instance.Employees.FirstOrDefault(e => !e.IsDeleted && e.ExtId == user.Id);
                if (_employee == null)
                {
                    _employee = new Employee { ExtId = user.Id, Card = user.AuthCard?.Slip };
                }
                else
                {
                    // The user's auth card is the source of truth: a differing card is copied onto
                    // the employee and the cache reloaded.
                    if (user.AuthCard?.Slip != _employee.Card)
                    {
                        _employee.Card = user.AuthCard?.Slip;
                        EmployeeDataLoader.Instance.UpdateAll();
                    }
                }

                _name = user.Name.Local;
            }
            catch (Exception err)
            {
                NLogger.Log.Error(err);
            }
        }

        /// <summary>
        /// Ensures the user has a card, opens the fingerprint dialog through the UI dispatcher,
        /// then reloads the cache and, if a server employee now has that card, rebinds to it and
        /// refreshes the grid row.
        /// </summary>
        public void RegisterFingerprints(NewEmployee employee, object card, DataGridViewCellCollection dataGrid)
        {
            try
            {
                if (string.IsNullOrEmpty(_employee.Card)) 
                {
                    Helper.NewCardNumber(_user);
                }
                _employee.Card = _user.AuthCard.Slip;
                // Reassigns only the local parameter; the caller's value is unchanged, and the new
                // card is what the dialog and the lookup below use.
                card = _user.AuthCard.Slip;
                BeOpen.Front.UI.UiDispatcher.DispatcherCallback(() =>
                {
                    dialog = new BioControlWpf(Resources.DeviceConnected);
                    dialog.SaveEmployeeInfo(employee, card, _user.Id);
                    dialog.ShowDialog();
                });

                EmployeeDataLoader.Instance.UpdateAll();
                // The lookup is by card, because an employee first created by the dialog could not
                // be matched by the earlier Id search.
                var emp = EmployeeDataLoader.Instance.Employees.FirstOrDefault(e => !e.IsDeleted && e.Card == card.ToString());

                if (emp != null)
                {
                    _employee = emp;
                    EmployeesUserControl.FillRow(dataGrid);
                }
            }
            catch (Exception error)
            {
                NLogger.Log.Error($"{error}");
            }
        }

        /// <summary>
        /// Looks the employee up on the server by card, deletes each of its live fingerprints, and
        /// deletes the employee record too when it owns no live faces. Only web errors are caught
        /// and logged.
        /// </summary>
        public void Delete(NewEmployee employee)
        {
            try
            {
                var serverEmployee = EmployeeDataLoader.Instance.Employees.FirstOrDefault(e => !e.IsDeleted && e.Card == employee.Card);
                if (serverEmployee == null)
                {
                    return;
                }
                _employee = serverEmployee;
                var deletingFaces = EmployeeDataLoader.Instance.Fingers.Where(f => !f.IsDeleted && f.Owner == _employee.Id);
                foreach (FingerprintModel finger in deletingFaces)
                {
                    if (_apiClient.TryDeleteFingerprint(finger.Id))
                    {
                        NLogger.Log.Info($"Delete Fingerprint: The fingerprint {finger.Id} of the employee with card {_employee.Card} was deleted from server!");
                    }
                    else
                    {
                        NLogger.Log.Warn($"Delete Fingerprint: The fingerprint {finger.Id} of the employee with card {_employee.Card} was NOT deleted from server!");
                    }
                }
                if (!EmployeeDataLoader.Instance.Faces.Exists(f => !f.IsDeleted && f.Owner == _employee.Id))
                {
                    _apiClient.TryDeleteEmployee(_employee.Id);
                    NLogger.Log.Info("Delete Fingerprint: Employee with card " + _employee.Card + " was deleted from server, because he has no faces!");
                }

                EmployeeDataLoader.Instance.UpdateAll();
            }
            catch (WebException error)
            {
                NLogger.Log.Error($"Delete Fingerprint: {error}");
            }
        }

        public override string ToString()
        {
            return _name;
        }
    }

    /// <summary>
    /// One grid filter: a name, an Id used by the department combo, and the NewEmployee objects for
    /// the users shown under it.
    /// </summary>
    public class DepartmentEmployees
    {
        public string DepartmentName { get; set; }

        public Guid DepartmentId { get; set; }

        public int EmployeesCount { get; set; }

        public List<NewEmployee> Employees { get; set; }

        private static List<User> allUsers { get; set; }

        /// <summary>
        /// Builds the "All" list from the shared static user list; it must run after the other
        /// lists have been built for the current fill.
        /// </summary>
        public DepartmentEmployees()
        {
            DepartmentName = "All";
            DepartmentId = Guid.Empty;
            Employees = allUsers.Select(u => new NewEmployee(u)).ToList();
            EmployeesCount = Employees.Count();
        }

        /// <summary>
        /// Also resets the shared list to the visible users without a department preference; every
        /// fill creates this entry first.
        /// </summary>
        public DepartmentEmployees(List<User> users, bool constructFaceEmployeesList = false)
        {
            DepartmentName = "NoDepartmentPreference";
            DepartmentId = Guid.Empty;

            var usersList = users.Where(u => UserHelper.IsVisible(u)).ToList();
            
            allUsers = usersList;

            Employees = usersList.Select(u => new NewEmployee(u)).ToList();
            EmployeesCount = Employees.Count();
        }

        public DepartmentEmployees(IReadOnlyCollection<User> users, DepartmentEntity department)
        {
            DepartmentName = department.Name;
            DepartmentId = department.Id;

            var usersList = users.Where(u => UserHelper.IsVisibleForDepartment(u, department)).ToList();

            Employees = usersList.ToList().Select(u => new NewEmployee(u)).ToList();
            EmployeesCount = Employees.Count();

            // Adds this department's users to the shared list, skipping those already present, so
            // "All" holds each user once.
            allUsers.AddRange(usersList.Where(u => !allUsers.Contains(u)));
        }

        public static void AddAllEmployeesList(List<DepartmentEmployees> departmentsEmployees)
        {
            var all = new DepartmentEmployees();
            departmentsEmployees.Insert(0, all);
        }
    }
}
