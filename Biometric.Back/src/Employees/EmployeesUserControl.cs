/*
 * A WinForms tab that lists staff users in a grid with their fingerprint and card state on the
 * biometric server, and lets the operator filter by name and department, register fingerprints and
 * delete them. The constructor loads settings and builds the API client. Only when the server is
 * registered does it first remove server records of deleted users, then build the controls and
 * fill the grid on a worker thread. All controls, the department lists and the employee list are
 * static, so every instance of the tab shares one grid. FillGrid rebuilds the department lists
 * that UpdateRowsVisibility later filters from, so filtering needs at least one fill first.
 */
using Biometric.ApiClient;
using Biometric.ApiClient.Models;
using Biometric.Back.Helpers;
using Biometric.Back.OldSettings;
using Biometric.Back.Properties;
using Biometric.Back.Settings;
using Resto.Data;
using Resto.Framework.Data;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Biometric.Back.Employees
{
    public class EmployeesUserControl : UserControl
    {
        /// <summary>
        /// Static, so FillGrid can be called without an instance (it is public static) and every
        /// instance shows the same grid; its lock serialises grid rebuilds and cell actions.
        /// </summary>
        protected static DataGridView _grid;
        protected static FlowLayoutPanel _panel;
        protected static TextBox _searchBox;
        protected static ComboBox _departmentCombo;

        private static BiometricApiClient _apiClient;

        /// <summary>
        /// Combo source: the store's departments plus two leading entries, a blank one and the
        /// "without binding" one, both with Guid.Empty as Id.
        /// </summary>
        private static List<DepartmentEntity> _departments;
        /// <summary>
        /// Rebuilt on each FillGrid; index 0 holds every visible user, index 1 those without a
        /// preferred department, then one entry per permitted department.
        /// </summary>
        private static List<DepartmentEmployees> _departmentsEmployees;


        public EmployeesUserControl()
        {
            // Create API client
            SettingsLoader.Instance.LoadSettings();
            // Settings must be loaded before this line, because the client is built from the
            // loaded address, timeout and credentials.
            _apiClient = new BiometricApiClient(SettingsLoader.Instance.ServerAddress, SettingsLoader.Instance.Timeout,
                SettingsLoader.Instance.Login, SettingsLoader.Instance.Pas);

            // When the server is not registered only the message is shown; Initialize never runs,
            // so the tab stays empty and the static controls are not created.
            if (!Helper.IsServerRegistred())
            {
                NLogger.Log.Error("[EmployeeTabControl] Server is not registred on biometric server");
                MessageBox.Show(Resources.ServerNotReg, Resources.ProductName);
            }
            else
            {
                CleanDeletedEmployees();
                Initialize();
            }
        }

        private async void Initialize()
        {
            // Both extra rows are inserted at the front. Index 0 is the blank "no filter" entry
            // and index 1 is the "without binding" entry, which UpdateRowsVisibility recognises by
            // its text.
            _departments = EntityManager.INSTANCE.GetAll<DepartmentEntity>().ToList();
            _departments.Insert(0, new Department() { Name = string.Empty, Id = Guid.Empty });
            _departments.Insert(1, new Department() { Name = Resources.WithoutBinding, Id = Guid.Empty });

            _panel = new FlowLayoutPanel
            {
                Dock = DockStyle.Top,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                WrapContents = true,
                FlowDirection = FlowDirection.LeftToRight
            };
            var refreshButton = new Button { Text = "↻" };

            var openExtraSettingsButton = new Button { Text = "⚙" };
            openExtraSettingsButton.Click += ExtraSettings.ExtraSettingsBox.ChangeExternally;

            _searchBox = new TextBox { Anchor = AnchorStyles.Bottom };

            // Restricted users see only permitted departments plus entries with an empty name, so
            // the blank entry always stays; "without binding" stays only if the permitted set
            // contains Guid.Empty.
            if (BiometricPlugin.IsAllDepartments)
                _departmentCombo = new ComboBox { DataSource = _departments.ToList(), DisplayMember = "Name", ValueMember = "Id", Anchor = AnchorStyles.Bottom };
            else
                _departmentCombo = new ComboBox
                {
                    DataSource = _departments.Where(d => BiometricPlugin.UserDepartments.Contains(d.Id) || string.IsNullOrEmpty(d.Name)).ToList(),
                    DisplayMember = "Name",
                    ValueMember = "Id",
                    Anchor = AnchorStyles.Bottom
                };
            var filterButton = new Button { Text = "🔍" };
            var OldButton = new Button { Text = Resources.TransferButton };
            OldButton.Width = 150;
            OldButton.Click += OldSettingsLoader.ChangeExternally;

            _panel.Controls.Add(refreshButton);
            _panel.Controls.Add(new Label() { Text = Resources.EmployeeName, Anchor = AnchorStyles.None, AutoSize = true });
            _panel.Controls.Add(_searchBox);
            _panel.Controls.Add(new Label() { Text = Resources.TradingCompany, Anchor = AnchorStyles.None, AutoSize = true });
            _panel.Controls.Add(_departmentCombo);
            _panel.Controls.Add(filterButton);
            _panel.Controls.Add(OldButton);
            _panel.Controls.Add(openExtraSettingsButton);

            // Read-only with no add or delete rows; the only actions are the two button columns,
            // handled in grid_CellContentClick.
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
            // Column names are used as keys by FillRow and the click handler, so renaming one
            // means changing those lookups too.
            _grid.Columns.Add(new DataGridViewTextBoxColumn
            {
                Name = "Employee",
                HeaderText = Resources.Employee,
                SortMode = DataGridViewColumnSortMode.NotSortable
            });
            _grid.Columns.Add(new DataGridViewButtonColumn
            {
                Name = "FPBtn",
                HeaderText = Resources.FP,
                SortMode = DataGridViewColumnSortMode.NotSortable
            });
            _grid.Columns.Add(new DataGridViewTextBoxColumn
            {
                Name = "Card",
                HeaderText = Resources.Card,
                SortMode = DataGridViewColumnSortMode.NotSortable
            });
            _grid.Columns.Add(new DataGridViewButtonColumn { Name = "DeleteBtn", HeaderText = Resources.Delete, SortMode = DataGridViewColumnSortMode.NotSortable });

            // The first fill runs on the thread pool and is awaited, so the click handlers below
            // are attached and the controls added only after it finishes or fails.
            await Task.Run(() => FillGrid(), BiometricPlugin.CancelTokenSource.Token);
            // Cell clicks, filtering and fingerprint work run on the UI thread, which owns the
            // controls. They share the lock on _grid with FillGrid.
            _grid.CellContentClick += (s, e) => grid_CellContentClick(s, e);
            filterButton.Click += (s, e) => UpdateRowsVisibility();
            refreshButton.Click += (s, e) =>
            {
                // The refresh button runs the full rebuild, including the server reload in
                // UpdateAll, directly in the click handler.
                FillGrid();
            };

            // The Fill grid is added before the Top panel, so the panel is docked first at the top
            // and the grid fills the rest.
            Controls.Add(_grid);
            Controls.Add(_panel);
            Dock = DockStyle.Fill;
        }

        /// <summary>
        /// Disables all input while a fill, filter or fingerprint action runs; each caller pairs it
        /// with UnlockTab in a finally block.
        /// </summary>
        private static void LockTab()
        {
            _grid.Enabled = false;
            _panel.Enabled = false;
            _searchBox.Enabled = false;
            _departmentCombo.Enabled = false;
        }

        private static void UnlockTab()
        {
            _grid.Enabled = true;
            _panel.Enabled = true;
            _searchBox.Enabled = true;
            _departmentCombo.Enabled = true;
        }

        /// <summary>
        /// Removes from the biometric server every live employee whose card matches the auth card
        /// of a user marked deleted locally. Failures are logged per employee and do not stop the
        /// loop.
        /// </summary>
        private async void CleanDeletedEmployees()
        {
            try
            {
                var deletedEmployees = EntityManager.INSTANCE.GetAll<User>().Where(u => u.Deleted && u.AuthCard != null);
                if (deletedEmployees != null)
                {
                    // A lazy query: the log line, the count check and the loop below each run the
                    // comparison again against the loader's current list.
                    var employeesOnServer = EmployeeDataLoader.Instance.Employees.Where(e => !e.IsDeleted && deletedEmployees.Any(de => de.AuthCard.ToString() == e.Card));
                    NLogger.Log.Info($"[EmployeeTabControl:CleanDeletedEmployees] Biometric server contains {employeesOnServer.Count()} deleted employees");
                    if (employeesOnServer.Count() > 0)
                    {
                        // The deletions run on a background task and are awaited, so the
                        // constructor continues into Initialize before they complete.
                        await Task.Factory.StartNew(() =>

                        {
                            foreach (var employee in employeesOnServer)
                            {
                                // Checked before each deletion, so cancelling the plugin stops
                                // after the current one and leaves the rest on the server.
                                if (BiometricPlugin.CancelTokenSource.Token.IsCancellationRequested)
                                {
                                    return;
                                }
                                NLogger.Log.Info($"[EmployeeTabControl:CleanDeletedEmployees] Trying delete employee {employee.Id} with card {employee.Card} from biometric server");
                                var operationResult = _apiClient.TryDeleteEmployee(employee.Id);
                                if (!operationResult)
                                {
                                    NLogger.Log.Error($"[EmployeeTabControl:CleanDeletedEmployees] Failed to delete employee {employee.Id} with card {employee.Card} from biometric server!");
                                }
                                else
                                    NLogger.Log.Info($"[EmployeeTabControl:CleanDeletedEmployees] Employee was deleted from biometric server!");
                            }
                        }, BiometricPlugin.CancelTokenSource.Token);
                    }
                }
            }
            catch (Exception e)
            {
                NLogger.Log.Error($"[EmployeeTabControl:CleanDeletedEmployees] Error: {e}");
            }
        }

        /// <summary>
        /// Reloads server data, rebuilds the per-department lists and fills the grid with every
        /// visible user. Called once at start-up and by the refresh button.
        /// </summary>
        public static void FillGrid()
        {
            lock (_grid)
                try
                {
                    LockTab();
                    // Refreshes the cached server employees and fingerprints before NewEmployee
                    // objects are built, because each one matches itself against that cache.
                    EmployeeDataLoader.Instance.UpdateAll();
                    _grid.Rows.Clear();

                    // Only active staff who are not plugin users and have a non-empty code are
                    // considered.
                    var users = EntityManager.INSTANCE.GetAll<User>().Where(u => !u.Deleted && u.Employee && !u.PluginUser && (u.Code != string.Empty)).ToList();


                    _departmentsEmployees = new List<DepartmentEmployees>();

                    // This entry must be built first: its constructor sets the static user list
                    // that the department entries extend and that the "All" entry reads.
                    _departmentsEmployees.Add(new DepartmentEmployees(users.Where(u => u.PreferredDepartment == null).ToList()));

                    foreach (var department in EntityManager.INSTANCE.GetAll<DepartmentEntity>().Where(d => BiometricPlugin.UserDepartments.Contains(d.Id)))
                    {
                        _departmentsEmployees.Add(new DepartmentEmployees(users, department));
                    }


                    // Inserts the "All" entry at index 0. With two permitted departments the list
                    // becomes All, NoDepartmentPreference, D1, D2.
                    DepartmentEmployees.AddAllEmployeesList(_departmentsEmployees);

                    // The initial grid shows the "All" entry, i.e. every user visible in any of
                    // the lists.
                    _employees = _departmentsEmployees.First().Employees;

                    foreach (var emp in _employees)
                    {
                        // The row is added with the NewEmployee object as the first cell value;
                        // FillRow reads it back from that cell to fill the other columns.
                        var rowIndex = _grid.Rows.Add(emp);
                        FillRow(_grid.Rows[rowIndex].Cells);
                    }

                    _grid.Sort(_grid.Columns["Employee"], ListSortDirection.Ascending);


                    var message = "Department Employees:\n";
                    foreach (var departmentEmployees in _departmentsEmployees)
                    {
                        message += $"{departmentEmployees.DepartmentName} ({departmentEmployees.EmployeesCount})\n";
                    }
                    NLogger.Log.Info(message);

                }
                catch (Exception e)
                {
                    NLogger.Log.Error(e);
                }
                finally
                {
                    UnlockTab();
                }
        }

        /// <summary>
        /// Fills a row's status cells from the NewEmployee stored in its Employee cell. The
        /// fingerprint cell shows a check on green and the delete cell shows a cross only when the
        /// employee has live fingerprints on the server; otherwise both are blank on white.
        /// </summary>
        public static void FillRow(DataGridViewCellCollection cells)
        {
            var emp = cells["Employee"].Value as NewEmployee;
            cells["FPBtn"].Value = emp.IsOnServer ? "✔" : "";
            cells["FPBtn"].Style.BackColor = emp.IsOnServer ? Color.LightGreen : Color.White;
            cells["Card"].Value = emp.Card;
            cells["Card"].Style.BackColor = Color.White;
            cells["DeleteBtn"].Value = emp.IsOnServer ? "❌" : "";
        }

        /// <summary>
        /// Rebuilds the grid from the cached department lists without contacting the server,
        /// keeping names that contain the search text ignoring case; an empty search keeps
        /// everyone.
        /// </summary>
        private void UpdateRowsVisibility()
        {
            lock (_grid)
                try
                {
                    var namePhrase = _searchBox.Text;
                    // The "without binding" entry shares Guid.Empty with the blank entry, so it is
                    // told apart by its text and mapped by name to the no-preference list.
                    var withoutDepartment = _departmentCombo.SelectedItem.ToString() == Resources.WithoutBinding;
                    var departmentId = (Guid)_departmentCombo.SelectedValue;

                    DepartmentEmployees departmentEmployees = null;

                    if (withoutDepartment)
                        departmentEmployees = _departmentsEmployees.First(d => d.DepartmentName == "NoDepartmentPreference");
                    else
                        departmentEmployees = _departmentsEmployees.First(d => d.DepartmentId == departmentId);

                    LockTab();
                    _grid.Rows.Clear();

                    foreach (var emp in departmentEmployees.Employees)
                    {
                        // Example: search text "ann" keeps "Anna" and "JOANNA", because both sides
                        // are lowered before the substring test.
                        bool ret = emp.ToString().ToLower().Contains(namePhrase.ToLower());

                        if (ret)
                        {
                            var rowIndex = _grid.Rows.Add(emp);
                            FillRow(_grid.Rows[rowIndex].Cells);
                        }
                    }
                    _grid.Sort(_grid.Columns["Employee"], ListSortDirection.Ascending);


                    var message = "Department Employees:";
                    foreach (var departmentEmployee in _departmentsEmployees)
                    {
                        message += $"{departmentEmployee.DepartmentName} ({departmentEmployee.EmployeesCount}) ";
                    }
                    NLogger.Log.Info(message);
                }
                catch (Exception)
                {
                }
                finally
                {
                    UnlockTab();
                }
        }

        /// <summary>
        /// Handles the fingerprint and delete buttons; clicks on other columns or on the header row
        /// (RowIndex -1) do nothing.
        /// </summary>
        private void grid_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex < 0)
                return;
            var isFpBtn = (e.ColumnIndex == _grid.Columns["FPBtn"].Index);
            var isDelBtn = (e.ColumnIndex == _grid.Columns["DeleteBtn"].Index);
            if (isFpBtn || isDelBtn)
            {
                var employee = _grid.Rows[e.RowIndex].Cells["Employee"].Value as NewEmployee;
                // Read before any action, so it is the card shown before registration;
                // RegisterFingerprints may assign a new one.
                var card = _grid.Rows[e.RowIndex].Cells["Card"].Value;

                try
                {
                    LockTab();
                    if (isFpBtn)
                    {
                        var dataGrid = _grid.Rows[e.RowIndex].Cells;
                        employee.RegisterFingerprints(employee, card, dataGrid);
                    }
                    else if (isDelBtn && employee.IsOnServer)
                    {
                        // The owner form is TopMost so the prompt stays above other windows.
                        if (MessageBox.Show(new Form { TopMost = true }, $"{Resources.DeleteEmployeeFP} {employee}?", Resources.Deleting,
                                MessageBoxButtons.YesNo) == DialogResult.Yes)
                        {
                            employee.Delete(employee);
                        }
                    }
                    // Refreshes the clicked row after either action so the check mark, colour and
                    // card reflect the new server state.
                    FillRow(_grid.Rows[e.RowIndex].Cells);
                }
                catch (Exception ex)
                {
                    NLogger.Log.Info(ex);
                }
                finally
                {
                    UnlockTab();
                }
            }
        }

        /// <summary>
        /// The "All" list from the last fill; kept only to feed the initial grid.
        /// </summary>
        private static List<NewEmployee> _employees = new List<NewEmployee>();
    }

}
