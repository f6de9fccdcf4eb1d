/*
 * Shows a tab that lists back-office employees with their face-registration state on the biometric
 * server and on its controllers, and lets an operator register or delete a face for each employee.
 * The constructor resolves the org unit for this server, starts a cleanup of server records left
 * for deleted users, builds the UI and fills the grid. FillGrid and UpdateRowsVisibility both
 * rebuild rows under a lock on the grid and record each row index with its user id in
 * _employeesMap. Grid clicks run off the UI thread, and they and the Mark callbacks find their
 * rows through that map and redraw them with FillRow.
 */
using Biometric.ApiClient;
using Biometric.ApiClient.Models;
using Biometric.Back.Helpers;
using Biometric.Back.Services;
using Biometric.Back.Settings;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Biometric.Back.Properties;
using BeOpen.Front.UI;
using Resto.Data;
using Resto.Framework.Data;

namespace Biometric.Back.Employees
{
    using System.ComponentModel;

    public class EmployeeTabControl : UserControl
    {
        /// <summary>
        /// Static, so each new control replaces the client used by every instance, including
        /// background work still running.
        /// </summary>
        private static BiometricApiClient _apiClient;
        private ControllerDataLoader _controllerDataLoader;
        /// <summary>
        /// Maps a grid row index to a user id; it is cleared and refilled together with the rows,
        /// so it only describes the current grid contents.
        /// </summary>
        private Dictionary<int, Guid> _employeesMap;
        private OrgUnit _orgUnit;
        protected DataGridView _grid;
        protected FlowLayoutPanel _panel;
        protected TextBox _searchBox;
        protected ComboBox _departmentCombo;
        private LoadBar _load { get; set; }
        private IContainer components = null;

        public EmployeeTabControl()
        {
            _apiClient = new BiometricApiClient(
                SettingsLoader.Instance.ServerAddress,
                SettingsLoader.Instance.Timeout,
                SettingsLoader.Instance.Login,
                SettingsLoader.Instance.Pas);
            // If the server is not registered, or no org unit matches its guid, the constructor
            // returns before building any UI and leaves an empty control.
            if (!Helper.IsServerRegistred())
            {
                NLogger.Log.Error("[EmployeeTabControl] Server is not registred on biometric server");
                MessageBox.Show(Resources.ServerNotReg, Resources.ProductName);
                return;
            }

            // Takes the first org unit whose ExtKey equals this server's guid; Guid.Parse throws
            // if the stored value is not a guid.
            _orgUnit = _apiClient.GetOrgUnit().FirstOrDefault(o => o.ExtKey == Guid.Parse(Helper.GetServerGuid()));
            if (_orgUnit == null)
            {
                NLogger.Log.Error($"[EmployeeTabControl] Failed to collect orgUnit from biometric server with ExtId {Helper.GetServerGuid()}");
                MessageBox.Show(Resources.ServerNotReg, Resources.ProductName);
                return;
            }
            _controllerDataLoader = new ControllerDataLoader(_orgUnit);
            _employeesMap = new Dictionary<int, Guid>();
            
            // Not awaited: it runs until its first await, then the constructor goes on to build
            // and fill the grid while the deletions continue.
            CleanDeletedEmployees();
            InitializeComponent();
            Initialize();
            FillGrid();
        }


        /// <summary>
        /// Builds the filter panel and grid and wires their events; it uses _orgUnit, so it must
        /// run after the constructor has found it.
        /// </summary>
        void Initialize()
        {
            var departments = EntityManager.INSTANCE.GetAll<DepartmentEntity>().Select(d => new { Name = d.Name, Id = d.Id }).ToList();
            // "All" carries Guid.Empty, which UpdateRowsVisibility treats as no department filter.
            departments.Insert(0, new {Name = "All", Id = Guid.Empty});
            // Outside a chain, only the department whose Id equals the org unit's ExtKey stays, so
            // the "All" entry is dropped as well unless that key is empty.
            if (!Resto.Common.CompanySetup.IsChain)
                departments = departments.Where(d => d != null && d.Id == _orgUnit.ExtKey).ToList();

        _panel = new FlowLayoutPanel()
            {
                Dock = DockStyle.Top,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                WrapContents = true,
                FlowDirection = FlowDirection.LeftToRight
            };
            var refreshBtn = new Button {Text = "↻"};
            var searchBtn = new Button {Text = "🔍"};
            _departmentCombo = new ComboBox {DataSource = departments, DisplayMember = "Name", ValueMember = "Id", Anchor = AnchorStyles.Bottom};
            _panel.Controls.Add(new Label {Text = Resources.EmployeeName, Anchor = AnchorStyles.None, AutoSize = true});
            _panel.Controls.Add(new Label { Text = Resources.TradingCompany, Anchor = AnchorStyles.None, AutoSize = true });
            _searchBox = new TextBox{Anchor = AnchorStyles.Bottom};
            _panel.Controls.Add(_searchBox);
            _panel.Controls.Add(refreshBtn);
            _panel.Controls.Add(searchBtn);
            _panel.Controls.Add(_departmentCombo);

            _grid = new DataGridView
            {
                Dock = DockStyle.Fill,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                BackgroundColor = SystemColors.Control,
                ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize,
                Margin = new Padding(3, 100, 3, 3),
                ReadOnly = true
            };
            _grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "Employee", HeaderText = Resources.Employee, SortMode = DataGridViewColumnSortMode.NotSortable });
            _grid.Columns.Add(new DataGridViewButtonColumn { Name = "Face", HeaderText = Resources.EmployeeFaceTab, SortMode = DataGridViewColumnSortMode.NotSortable });
            _grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "Card", HeaderText = Resources.Card, SortMode = DataGridViewColumnSortMode.NotSortable });
            _grid.Columns.Add(new DataGridViewButtonColumn { Name = "DeleteBtn", HeaderText = Resources.Delete, SortMode = DataGridViewColumnSortMode.NotSortable });
        
            // Clicks are handled on a thread-pool task with the plugin's cancellation token, so
            // ClickOnGrid must reach every control through Invoke; a token that is already
            // cancelled keeps the task from starting.
            _grid.CellContentClick += (s, e) => Task.Run(() => ClickOnGrid(s, e), BiometricPlugin.CancelTokenSource.Token);
            // Search rebuilds rows from data already loaded, while refresh reloads everything from
            // the server and controllers through FillGrid.
            searchBtn.Click += (s, e) => UpdateRowsVisibility();
            refreshBtn.Click += (s, e) => FillGrid();

            Controls.Add(_grid);
            Controls.Add(_panel);
            Dock = DockStyle.Fill;
        }

        /// <summary>
        /// Reloads server data, reads the controllers' card lists and the back-office users, and
        /// rebuilds every row. It then asks the controllers to send their faces to the access
        /// system, with MarkEmployeeAsHaveFaceOnAcs redrawing the affected rows.
        /// </summary>
        void FillGrid()
        {
            // Locking the grid keeps this method and UpdateRowsVisibility from rebuilding the rows
            // and the map at the same time.
            lock (_grid)
            {
                try
                {
                    // The loading bar is created through the UI dispatcher, and finally closes it
                    // through the bar's own dispatcher.
                    UiDispatcher.DispatcherCallback(() =>
                    {
                        _load = new LoadBar { AllowsTransparency = true };
                        _load.Topmost = true;
                        _load.Show();
                    });
                    LockTab();
                    _grid.Rows.Clear();

                    // Обновление сотрудников и лиц на сервере
                    var employeeDataLoader = EmployeeDataLoader.Instance;
                    employeeDataLoader.UpdateAll();
                   

                    // A server employee counts only if it owns at least one face that is not
                    // deleted; both are lazy queries, evaluated again for every row.
                    var serverFaces = EmployeeDataLoader.Instance.Faces.Where(f => !f.IsDeleted);
                    var serverEmployees = EmployeeDataLoader.Instance.Employees.Where(e => !e.IsDeleted && serverFaces.Any(f => f.Owner == e.Id));

                    // Получение сотрудников на контроллерах
                    var contorllerEmployees = _controllerDataLoader.GetEmployeesFromControllers();

                    // Получение сотрудников из iiko
                    var users = EntityManager.INSTANCE.GetAll<User>().Where(u => !u.Deleted && u.Employee && !u.PluginUser && u.Code != string.Empty).ToList();
                    // Outside a chain, users without a department list are kept; otherwise a user
                    // is kept if its preferred department or any assigned department has the org
                    // unit's ExtKey. Example: assigned [A, B], preferred A, key B: the preferred
                    // check fails, the assigned list contains B, so the user is kept.
                    if (!Resto.Common.CompanySetup.IsChain)
                    {
                        users = users.Where(u =>
                        {
                            if (u.AssignedToDepartments != null)
                            {
                                if (u.PreferredDepartment != null && u.PreferredDepartment.Id == _orgUnit.ExtKey)
                                    return true;
                            }
                            else
                                return true;
                            return u.AssignedToDepartments.Select(d => d.Id).Contains(_orgUnit.ExtKey);
                        }).ToList();
                    }

                    // Cleared with the rows, so the indexes returned by Rows.Add start again at 0
                    // and match the map keys.
                    _employeesMap.Clear();

                    // Заполнение грида
                    foreach (var user in users.OrderBy(u => u.NameLocal))
                    {
                        var row = new DataGridViewRow();
                        var index = _grid.Rows.Add(row);
                        _employeesMap.Add(index, user.Id);

                        // Matching is by card: a user is on the server or on a controller when its
                        // AuthCard Slip equals a server employee's Card or a controller entry, and
                        // a user without a card matches neither.
                        var isOnServer = serverEmployees != null && serverEmployees.Any(e => user.AuthCard != null && e.Card == user.AuthCard.Slip);
                        var isOnController = contorllerEmployees != null && contorllerEmployees.Any(c => user.AuthCard != null && c == user.AuthCard.Slip);
                        var cardNumber = user.AuthCard != null ? user.AuthCard.Slip : string.Empty;
                        FillRow(index, isOnServer, isOnController, user.Name.Local, cardNumber);
                    }

                    // A second UpdateAll reloads server data after the grid is built and before
                    // the controller faces are sent.
                    employeeDataLoader.UpdateAll();
                    _controllerDataLoader.SendFacesFromAllControllersToAcs(MarkEmployeeAsHaveFaceOnAcs);
                 
                    NLogger.Log.Info($"[EmployeeTabControl:FillGrid] Grid filled with {users.Count()} employees");
                }
                catch (Exception ex)
                {
                    NLogger.Log.Error($"[EmployeeTabControl:FillGrid] Error: {ex}");
                }
                finally
                {
                    UnlockTab();
                    _load.Dispatcher.Invoke(new Action(() =>
                    {
                        _load.Close();
                    }));
                }
            }
        }

        DataGridViewRow FillRow(int index, bool isOnServer, bool isOnController, string name, string card)
        {
            var row = _grid.Rows[index];
            // On the server the cell shows "✔" on green; only on a controller it shows "↓" on
            // white; neither leaves the cell empty and no delete mark is shown.
            row.Cells["Face"].Value = isOnServer ? "✔" : (isOnController ? "↓" : "");
            row.Cells["Face"].Style.BackColor = isOnServer ? Color.LightGreen : Color.White;
            row.Cells["Employee"].Value = name;
            row.Cells["Card"].Value = card;
            row.Cells["Card"].Style.BackColor = Color.White;
            row.Cells["DeleteBtn"].Value = (isOnServer || isOnController) ? "❌" : "";
            return row;
        }

        /// <summary>
        /// Filters rows by a lowercased name substring and, in a chain, by the selected department,
        /// using the loader's cached data without calling UpdateAll.
        /// </summary>
        void UpdateRowsVisibility()
        {
            lock (_grid)
            {
                try
                {
                    LockTab();
                    _grid.Rows.Clear();

                    // Заполнение грида
                    var searchText = _searchBox.Text.ToLower();
                    // SelectedValue is the Id of the anonymous department item, a Guid; Guid.Empty
                    // means "All".
                    var departmentId = (Guid)_departmentCombo.SelectedValue;
                    var users = EntityManager.INSTANCE.GetAll<User>().Where(u => !u.Deleted && u.Employee && !u.PluginUser && u.Code != string.Empty &&
                        u.NameLocal.ToLower().Contains(searchText)).ToList();
                    if (!Resto.Common.CompanySetup.IsChain)
                    {
                        users = users.Where(u =>
                        {
                            if (u.AssignedToDepartments != null)
                            {
                                if (u.PreferredDepartment != null && u.PreferredDepartment.Id == _orgUnit.ExtKey)
                                    return true;
                            }
                            else
                                return true;
                            return u.AssignedToDepartments.Select(d => d.Id).Contains(_orgUnit.ExtKey);
                        }).ToList();
                    }
                    // The department filter only applies in a chain, and a user without a
                    // department list is dropped whenever a specific department is chosen.
                    if (Resto.Common.CompanySetup.IsChain && departmentId != Guid.Empty)
                        users = users.Where(u => u.AssignedToDepartments != null && u.AssignedToDepartments.Any(d => d.Id == departmentId)).ToList();
                    var serverFaces = EmployeeDataLoader.Instance.Faces.Where(f => !f.IsDeleted);
                    var serverEmployees = EmployeeDataLoader.Instance.Employees.Where(e => !e.IsDeleted && serverFaces.Any(f => f.Owner == e.Id));
                    var contorllerEmployees = _controllerDataLoader.GetEmployeesFromControllers();
                    _employeesMap.Clear();
                    foreach (var user in users.OrderBy(u => u.NameLocal))
                    {
                        var row = new DataGridViewRow();
                        var index = _grid.Rows.Add(row);
                        _employeesMap.Add(index, user.Id);

                        // A null or empty slip matches nothing, so such users show no face state.
                        var slip = user.AuthCard != null ? user.AuthCard.Slip : null;
                        var isOnServer = serverEmployees.Any(e => !string.IsNullOrEmpty(slip)&& e.Card == slip);
                        var isOnController = contorllerEmployees.Any(c => !string.IsNullOrEmpty(slip) && c == slip);
                        var cardNumber = String.IsNullOrEmpty(slip) ? string.Empty : slip;
                        FillRow(index, isOnServer, isOnController, user.Name.Local, cardNumber);
                    }

                    NLogger.Log.Info($"[EmployeeTabControl:UpdateRowsVisibility] Grid filled with {users.Count()} employees");
                }
                catch (Exception ex)
                {
                    NLogger.Log.Error($"[EmployeeTabControl:UpdateRowsVisibility] Error: {ex}");
                }
                finally
                {
                    UnlockTab();
                }
            }
        }

        /// <summary>
        /// Handles a Face click (register) or a DeleteBtn click (delete) for one row on a worker
        /// thread; header clicks (RowIndex -1) and clicks on other columns are ignored.
        /// </summary>
        void ClickOnGrid(object sender, DataGridViewCellEventArgs e)
        {
            var isCreateColumn = e.ColumnIndex == _grid.Columns["Face"].Index;
            var isDeleteColum = e.ColumnIndex == _grid.Columns["DeleteBtn"].Index;
            if (e.RowIndex < 0 || !isCreateColumn && !isDeleteColum)
                return;
            try
            {
                Invoke(new Action(LockTab));
                // The map is read on the UI thread through Invoke, the same thread that rebuilds
                // it.
                var userId = (Guid)Invoke(new Func<Guid>(() => _employeesMap[e.RowIndex]));
                // Reads the user again by id and requires it to be undeleted and of UserType
                // EMPLOYEE; a missing user throws, and the catch shows the message to the
                // operator.
                var user = EntityManager.INSTANCE.GetAll<User>().FirstOrDefault(u => !u.Deleted && u.UserType == UserType.EMPLOYEE && u.Id == userId);
                if (user == null)
                {
                    throw new Exception($"Failed to find user with id {userId}");
                }

                // The organization is matched by ExtId to the configured GuidOrg, and its Id
                // scopes the registration service.
                var organization = _apiClient.GetOrganization().FirstOrDefault(o => o.ExtId == SettingsLoader.Instance.GuidOrg);
                if (organization == null)
                {
                    throw new Exception("Failed to find organization with external id " + SettingsLoader.Instance.GuidOrg);
                }
                if (isCreateColumn)
                {
                    var employeeRegistrationService = new EmployeeRegistrationService(_apiClient, organization.Id);
                    // The callback redraws the row through Invoke because this method runs on a
                    // worker thread.
                    employeeRegistrationService.RegisterEmployeeWithFace(() =>
                        {
                            Invoke(new Action(() => MarkEmployeeAsCreatedOnController(user, true)));
                        }, user);
                }

                if (isDeleteColum)
                {
                    // A new TopMost form is the owner so the confirmation appears above other
                    // windows; answering No returns early, and finally still unlocks the tab.
                    var deleteResult = MessageBox.Show(new Form {TopMost = true},
                        $"{Resources.DeleteEmployeeFace} {user.NameLocal}?",
                        $"{Resources.Deleting}", MessageBoxButtons.YesNo);

                    if (deleteResult != DialogResult.Yes)
                    {
                        return;
                    }
                    var employeeRegistrationService = new EmployeeRegistrationService(_apiClient, organization.Id);
                    employeeRegistrationService.DeleteEmployeeWithFace(() =>
                    {
                        Invoke(new Action(() => MarkEmployeeAsCreatedOnController(user, false)));
                    }, user);
                }
            }
            catch (Exception ex)
            {
                NLogger.Log.Error($"[EmployeeTabControl:ClickOnGrid] Error: {ex}");
                MessageBox.Show(ex.Message, Resources.ProductName);
            }
            finally
            {
                Invoke(new Action(UnlockTab));
            }
        }

        /// <summary>
        /// Deletes from the biometric server every active employee whose card equals the AuthCard
        /// text of a user deleted in the back office. The loop runs on a task and checks
        /// cancellation before each deletion, and a failed deletion is logged and the loop moves
        /// on. Exceptions are logged here because async void cannot pass them to the caller.
        /// </summary>
        async void CleanDeletedEmployees()
        {
            try
            {
                var deletedEmployees = EntityManager.INSTANCE.GetAll<User>().Where(u => u.Deleted);
                if (deletedEmployees != null)
                {
                    // На бэке может остаться сотрудник с ключом карты которая уже удалили из счета, но бэк его не детектит как удаленного то и получается ситуация будет при сканирование лица и сопоставлению его с картой
                    var employeesOnServer = EmployeeDataLoader.Instance.Employees.Where(e => !e.IsDeleted && deletedEmployees.Any(de => de.AuthCard != null && de.AuthCard.ToString() == e.Card));
                    // employeesOnServer is a lazy query, evaluated again by each Count() and by
                    // the loop.
                    NLogger.Log.Info($"[EmployeeTabControl:CleanDeletedEmployees] Biometric server contains {employeesOnServer.Count()} deleted employees");
                    if (employeesOnServer.Count() > 0)
                    {
                        await Task.Factory.StartNew(() =>
                        {
                            foreach (var employeeOnServer in employeesOnServer)
                            {
                                if (BiometricPlugin.CancelTokenSource.Token.IsCancellationRequested)
                                    return;
                                NLogger.Log.Info($"[EmployeeTabControl:CleanDeletedEmployees] Trying delete employee {employeeOnServer.Id} with card {employeeOnServer.Card} from biometric server");
                                var deleteResult = _apiClient.TryDeleteEmployee(employeeOnServer.Id);
                                if (!deleteResult)
                                {
                                    NLogger.Log.Error($"[EmployeeTabControl:CleanDeletedEmployees] Failed to delete employee {employeeOnServer.Id} with card {employeeOnServer.Card} from biometric server!");
                                    
                                }
                                else
                                    NLogger.Log.Info($"[EmployeeTabControl:CleanDeletedEmployees] Employee was deleted from biometric server!");

                            }
                        }, BiometricPlugin.CancelTokenSource.Token);
                    }
                }
            }
            catch (Exception ex)
            {
                NLogger.Log.Error($"[EmployeeTabControl:CleanDeletedEmployees] Error: {ex}");

            }
            
        }

        /// <summary>
        /// Called through Invoke after a registration or deletion. It passes isOnServer false, so
        /// the row shows "↓" with a delete mark when isOnController is true and empty cells
        /// otherwise; users not in the current grid, for example ones hidden by search, are
        /// ignored.
        /// </summary>
        public void MarkEmployeeAsCreatedOnController(User user, bool isOnController)
        {
            if (!_employeesMap.Any(x => x.Value == user.Id))
                return;
            // Reverse lookup from user id to row index in the current grid.
            var index = _employeesMap.FirstOrDefault(x => x.Value == user.Id).Key;
            FillRow(index, false, isOnController, user.NameLocal, user.AuthCard.Slip);
            NLogger.Log.Info($"[EmployeeTabControl:CleanDMarkEmployeeAsCreatedOnControllereletedEmployees] Employee {user.NameLocal} marked as created!");
        }

        /// <summary>
        /// Callback from SendFacesFromAllControllersToAcs: it maps the access-system employee to a
        /// user by ExtId and redraws that row with the server state only, clearing the controller
        /// mark.
        /// </summary>
        public void MarkEmployeeAsHaveFaceOnAcs(Employee employee, bool isFaceOnAcs)
        {
            User user = EntityManager.INSTANCE.GetAll<User>().FirstOrDefault(u => !u.Deleted && u.Id == employee.ExtId);
            if (user == null || !_employeesMap.Any(x => x.Value == user.Id))
                return;
            var index = _employeesMap.FirstOrDefault(x => x.Value == user.Id).Key;
            FillRow(index , isFaceOnAcs, false, user.NameLocal, user.AuthCard.Slip);
            NLogger.Log.Info($"[EmployeeTabControl:CleanDMarkEmployeeAsCreatedOnControllereletedEmployees] Employee {user.NameLocal} marked as face on acs!");
        }

        /// <summary>
        /// Disables input while rows are rebuilt or a click is processed; it touches controls, so
        /// worker threads call it through Invoke.
        /// </summary>
        void LockTab()
        {
            _grid.Enabled = false;
            _panel.Enabled = false;
            _searchBox.Enabled = false;
            _departmentCombo.Enabled = false;
        }

        void UnlockTab()
        {
            _grid.Enabled = true;
            _panel.Enabled = true;
            _searchBox.Enabled = true;
            _departmentCombo.Enabled = true;
        }

        /// <summary>
        /// Disposes the component container; the grid and panel sit in Controls and are disposed by
        /// the base class.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        void InitializeComponent()
        {
            components = new Container();
            AutoScaleMode = AutoScaleMode.Font;
        }
    }
}
