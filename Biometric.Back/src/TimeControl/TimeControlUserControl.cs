/*
 * Builds a panel for recording attendance, with three parts: fingerprint open and close buttons,
 * an optional face-controller selector whose choice is saved in SettingsTimeControlCache, and a
 * grid of opened attendances read from AttendanceCache. The constructor checks server registration
 * and creates the API client. Initialize then builds each control group, adds them to the panel
 * and calls SetupItemsDisplaySettings, which fills the grid, loads the organization's controllers
 * into the combo box and restores the saved choice. The "Title; Ip" text of a combo item is shared
 * state: it is saved to the cache, and it is cut back at its last ';' to find the controller by
 * title. Saving replaces BiometricPlugin.ScanerWorker and subscribes
 * TimeControlService.OnCardRolled to it, while unchecking the face box clears the saved choice and
 * unsubscribes. The finger buttons run on pool threads, show their dialogs through UiDispatcher
 * and refresh the grid through BeginInvoke.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Threading;
using Resto.Common;
using Resto.Data;
using Resto.Framework.Data;
using System.Threading.Tasks;
using Biometric.ApiClient;
using Biometric.ApiClient.Models;
using Biometric.Back.Cache;
using Biometric.Back.Helpers;
using Biometric.Back.Settings;
using Biometric.DeviceClient;
using Newtonsoft.Json;
using NLog;
using Button = System.Windows.Forms.Button;
using Color = System.Drawing.Color;
using FontStyle = System.Drawing.FontStyle;
using Label = System.Windows.Forms.Label;
using Biometric.Back.Properties;
using BeOpen.Front.UI;

namespace Biometric.Back.TimeControl
{
    public class TimeControlUserControl : UserControl
    {
        /// <summary>
        /// Assigned only when the server is registered; GetControllersForCurrentOrganization is its
        /// only reader.
        /// </summary>
        private BiometricApiClient _apiClient;
        private ComboBox _controllerSelectionBox;
        private Label _controllerIpLabel;
        private Button _saveButton;
        /// <summary>
        /// Filled by SetupItemsDisplaySettings; the connection check and the save handler both look
        /// up a controller in it by title.
        /// </summary>
        private List<Controller> _controllers;
        /// <summary>
        /// Shows a circle glyph whose colour, green or red, reports the result of the most recent
        /// connection check.
        /// </summary>
        private Label _connectionStatus;
        private Label _fingerText;
        private CheckBox _useFaceControllerCheckBox;
        private DataGridView _openedAttendancesGrid;
        private Button _openButton;
        private Button _closeButton;
        /// <summary>
        /// A second separator line, kept as a field so that ShowOrHideFaceButtons can show it only
        /// while face control is enabled.
        /// </summary>
        private Label _stripText2;

        public TimeControlUserControl()
        {
            // When the server is not registered, the constructor returns before Initialize, so the
            // panel gets no child controls and _apiClient stays null.
            if (!Helper.IsServerRegistred())
            {
                NLogger.Log.Error("[TimeControlUserControl] Server is not registred on biometric server");
                MessageBox.Show(Resources.ServerNotReg, Resources.ProductName);
                return;
            }

            // The address, timeout and credentials all come from the SettingsLoader singleton as
            // it stands when the panel is constructed.
            _apiClient = new BiometricApiClient(SettingsLoader.Instance.ServerAddress,
                                                SettingsLoader.Instance.Timeout,
                                                SettingsLoader.Instance.Login,
                                                SettingsLoader.Instance.Pas);
            Initialize();
        }

        private void Initialize()
        {
            try
            {
                // The builder methods must run before the Controls.Add calls below, because those
                // calls pass in the fields the builders assign.
                InitializeFingerprintOpenCloseButtons();

                // A separator at y=70 that divides the fingerprint section (y 15–40) from the face
                // section (y 85 onward).
                var stripText1 = new Label
                {
                    Text = "---------------------------------------------------------------------------",
                    Location = new Point(5, 70),
                    AutoSize = true
                };

                InitializeFaceOpenCloseButtons();

                _stripText2 = new Label
                {
                    Text = "---------------------------------------------------------------------------",
                    Location = new Point(5, 195),
                    AutoSize = true
                };

                // Starts hidden; ShowOrHideFaceButtons shows it together with the face controls.
                _stripText2.Hide();

                InitializeOpenedAttendancesGrid();

                Controls.Add(_connectionStatus);
                Controls.Add(_controllerIpLabel);
                Controls.Add(_fingerText);
                Controls.Add(stripText1);
                Controls.Add(_stripText2);
                Controls.Add(_openButton);
                Controls.Add(_closeButton);
                Controls.Add(_useFaceControllerCheckBox);
                Controls.Add(_controllerSelectionBox);
                Controls.Add(_saveButton);
                Controls.Add(_openedAttendancesGrid);

                Dock = DockStyle.Fill;
                // Runs last because it reads the fields and controls created above. An exception
                // in any step is logged by the catch, and the remaining steps are skipped.
                SetupItemsDisplaySettings();
            }
            catch (Exception exception)
            {
                NLogger.Log.Error($"[TimeControlUserControl:Initialize] Error: {exception}");
            }
        }

        private void InitializeFaceOpenCloseButtons()
        {
            // The initial Checked value is true only when a controller choice was saved earlier,
            // that is, when the settings list is not empty.
            _useFaceControllerCheckBox = new CheckBox
            {
                Text = Resources.UseFaceScaner,
                TextAlign = ContentAlignment.BottomCenter,
                Location = new Point(10, 85),
                AutoSize = true,
                Checked = SettingsTimeControlCache.Instance.Cache.List.Count != 0
            };

            // The handler is attached after Checked has been set in the initializer, so the
            // initial value does not run ShowOrHideFaceButtons at this point; for an unchecked box
            // that would otherwise clear the cache.
            _useFaceControllerCheckBox.CheckedChanged += UseFaceControllerCheckBox_CheckedChange;

            _controllerIpLabel = new Label
            {
                Text = Resources.ListIpLabel,
                Location = new Point(10, 110),
                AutoSize = true
            };

            _controllerIpLabel.Hide();

            _controllerSelectionBox = new ComboBox
            {
                Name = "ip",
                Location = new Point(10, 135),
                Size = new Size(190, 5)
            };

            // DropDownList allows only the listed "Title; Ip" entries, which is the format the
            // title parsing in the connection check and the save handler depends on.
            _controllerSelectionBox.DropDownStyle = ComboBoxStyle.DropDownList;
            _controllerSelectionBox.Hide();

            // Placed at x=205, just right of the combo box, which spans x 10 to 200.
            _connectionStatus = new Label
            {
                Text = "◉",
                Location = new Point(205, 136),
                Font = new Font(new FontFamily("Arial"), 16, FontStyle.Regular, GraphicsUnit.Pixel)
            };

            _connectionStatus.Hide();

            _saveButton = new Button
            {
                Text = "💾",
                Location = new Point(10, 165),
            };

            // Saving is the only action that creates a scanner worker and subscribes the card
            // handler.
            _saveButton.Click += ClickOnSaveButton;
            _saveButton.Hide();
        }

        private void InitializeFingerprintOpenCloseButtons()
        {
            _fingerText = new Label
            {
                Text = Resources.FingerTextLabel,
                Location = new Point(10, 15),
                AutoSize = true
            };

            // The open and close buttons sit side by side at x 10 and x 110 on the same row.
            _openButton = new Button
            {
                Text = Resources.OpenAttendance,
                Location = new Point(10, 40),
            };

            _closeButton = new Button
            {
                Text = Resources.CloseAttendance,
                Location = new Point(110, 40),
            };

            // Each click starts the handler on a pool thread with the plugin's cancellation token.
            // If the token is already cancelled, Task.Run does not start the handler at all.
            _openButton.Click += (s, e) => Task.Run(() => { OpenAttendanceByFingerClick(); }, BiometricPlugin.CancelTokenSource.Token);
            _closeButton.Click += (s, e) => Task.Run(() => { CloseAttendanceByFingerClick(); }, BiometricPlugin.CancelTokenSource.Token);
        }

        private void InitializeOpenedAttendancesGrid()
        {
            // Built empty and read-only; rows are added only by UpdateOpenedAttendancesGrid.
            _openedAttendancesGrid = new DataGridView
            {
                Location = new Point(3, 240),
                Name = "OpenedAttendances",
                TabIndex = 0,
                ReadOnly = true
            };

            _openedAttendancesGrid.Columns.Add(new DataGridViewTextBoxColumn()
            {
                Name = "EmployeeName",
                HeaderText = Resources.Employee,
                ReadOnly = true,
                AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells,
                DefaultCellStyle = new DataGridViewCellStyle { WrapMode = DataGridViewTriState.True },
                SortMode = DataGridViewColumnSortMode.NotSortable
            });

            _openedAttendancesGrid.Columns.Add(new DataGridViewTextBoxColumn()
            {
                Name = "OpenTime",
                HeaderText = Resources.OpenedTime,
                ReadOnly = true,
                AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells,
                DefaultCellStyle = new DataGridViewCellStyle { WrapMode = DataGridViewTriState.True },
                SortMode = DataGridViewColumnSortMode.NotSortable
            });

            // Declared as a text column, but UpdateOpenedAttendancesGrid replaces each of its
            // cells with a button cell.
            _openedAttendancesGrid.Columns.Add(new DataGridViewTextBoxColumn()
            {
                Name = "CloseButton",
                HeaderText = Resources.CloseAttendance,
                ReadOnly = true,
                AutoSizeMode = DataGridViewAutoSizeColumnMode.ColumnHeader,
                DefaultCellStyle = new DataGridViewCellStyle { WrapMode = DataGridViewTriState.True },
                SortMode = DataGridViewColumnSortMode.NotSortable
            });

            _openedAttendancesGrid.ScrollBars = ScrollBars.None;

            // With no rows yet, the height is only the header height. The width adds 55 pixels to
            // the sum of the column widths and then adds the row-header width.
            var rowsHeight = _openedAttendancesGrid.Rows.GetRowsHeight(DataGridViewElementStates.None) +
                             _openedAttendancesGrid.ColumnHeadersHeight;
            var columnsWidth = _openedAttendancesGrid.Columns.GetColumnsWidth(DataGridViewElementStates.None) + 55;

            var totalWidth = columnsWidth + _openedAttendancesGrid.RowHeadersWidth;

            // Adds one pixel per row; at creation there are no rows, so nothing is added. For
            // example, a 23 px header and 0 rows give a client height of 23.
            rowsHeight += _openedAttendancesGrid.Rows.Count;
            _openedAttendancesGrid.ClientSize = new Size(totalWidth, rowsHeight);

            // CellContentClick fires when a cell's content is clicked, which for the button cells
            // means the ❌ button.
            _openedAttendancesGrid.CellContentClick += ClickOnOpenedAttendancesGrid;
            // Stays hidden until UpdateOpenedAttendancesGrid finds at least one opened attendance.
            _openedAttendancesGrid.Hide();
        }

        /// <summary>
        /// Opens a close dialog for the clicked row's employee, then rebuilds the grid so that any
        /// attendance closed in the dialog drops out of the list.
        /// </summary>
        private void ClickOnOpenedAttendancesGrid(object sender, DataGridViewCellEventArgs e)
        {
            try
            {
                // RowIndex -1 is the header row. Clicks in that row or in any column other than
                // the button column are ignored.
                if (e.RowIndex < 0 || e.ColumnIndex != _openedAttendancesGrid.Columns["CloseButton"].Index)
                    return;

                var nameUser = _openedAttendancesGrid["EmployeeName", e.RowIndex].Value.ToString();
                var time = _openedAttendancesGrid["OpenTime", e.RowIndex].Value;

                // The user is matched by the displayed name, so if two employees share a name the
                // first one found is used; if none matches, user is null.
                var user = EntityManager.INSTANCE.GetAll<User>().FirstOrDefault(u => u.NameLocal == nameUser);

                var closeAttendanceWindow = new CloseAttendanceDialogWindow(user, time);
                // ShowDialog blocks until the dialog closes, so the refresh below sees the state
                // the dialog left.
                closeAttendanceWindow.ShowDialog();

                UpdateOpenedAttendancesGrid();
            }
            catch (Exception exception)
            {
                NLogger.Log.Error($"[TimeControlUserControl:ClickOnOpenedAttendancesGrid] Error: {exception}");
            }
        }

        /// <summary>
        /// Rebuilds the grid from AttendanceCache, but only for the current login's user when that
        /// user is an administrator or holds a role named "ACS" or "mngrASC".
        /// </summary>
        private void UpdateOpenedAttendancesGrid()
        {
            try
            {
                // The current user is looked up by comparing LoginName with
                // User.GetCurrentLogin().
                var user = EntityManager.INSTANCE.GetAll<User>().FirstOrDefault(u => u.LoginName == User.GetCurrentLogin());

                if (!user.IsAdministrator && !user.Roles.Any(r => r.NameLocal == "ACS") &&
                    !user.Roles.Any(r => r.NameLocal == "mngrASC"))
                {
                    NLogger.Log.Warn($"[TimeControlUserControl:UpdateOpenedAttendancesGrid] User {user.NameLocal} doesn`t have permission to see opened attendances list!");
                    // Without permission the grid is left as it was, so if it was never shown it
                    // stays hidden.
                    return;
                }

                // Each item is a tuple whose Item1 carries EmployeeId and DateFrom.
                var attendances = AttendanceCache.Instance.Cache.Items;

                // An empty cache clears the rows but does not change the grid's visibility.
                if (attendances.Count == 0)
                {
                    NLogger.Log.Info("[TimeControlUserControl:UpdateOpenedAttendancesGrid] Opened attendances list are empty! ");
                    _openedAttendancesGrid.Rows.Clear();
                    return;
                }

                _openedAttendancesGrid.Show();
                _openedAttendancesGrid.Rows.Clear();
                // Creates attendances.Count blank rows, which the loop fills in order using the
                // index i.
                _openedAttendancesGrid.Rows.Add(attendances.Count);

                int i = 0;
                foreach (var item in attendances)
                {
                    // If the employee id is not found, employee is null and the name cell is left
                    // empty.
                    var employee = EntityManager.INSTANCE.GetAll<User>().FirstOrDefault(u => u.IdString == item.Item1.EmployeeId);

                    _openedAttendancesGrid.Rows[i].Cells["EmployeeName"].Value = employee?.NameLocal;
                    _openedAttendancesGrid.Rows[i].Cells["OpenTime"].Value = item.Item1.DateFrom;

                    // Swapping in a button cell for each row is what makes the text column show
                    // clickable ❌ buttons.
                    _openedAttendancesGrid.Rows[i].Cells["CloseButton"] = new DataGridViewButtonCell()
                    {
                        Value = "❌"
                    };

                    _openedAttendancesGrid.Rows[i].Cells["CloseButton"].Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
                    i++;
                }

                // The size is recomputed without the 55-pixel extra width used at creation. For
                // example, 3 rows of 22 px plus a 23 px header give 89, and adding 1 per row gives
                // 92.
                var rowsHeight = _openedAttendancesGrid.Rows.GetRowsHeight(DataGridViewElementStates.None) + _openedAttendancesGrid.ColumnHeadersHeight;
                rowsHeight += _openedAttendancesGrid.Rows.Count;
                var columnsWidth = _openedAttendancesGrid.Columns.GetColumnsWidth(DataGridViewElementStates.None);

                var totalWidth = columnsWidth + _openedAttendancesGrid.RowHeadersWidth;

                _openedAttendancesGrid.ClientSize = new Size(totalWidth, rowsHeight);
                // Scroll bars stay off, so the grid grows to fit all of its rows instead of
                // scrolling.
                _openedAttendancesGrid.ScrollBars = ScrollBars.None;

                // Update repaints the invalidated parts of the grid right away.
                _openedAttendancesGrid.Update();
            }
            catch (Exception exception)
            {
                NLogger.Log.Error($"[TimeControlUserControl:UpdateOpenedAttendancesGrid] Error: {exception}");
            }
        }

        private void SetupItemsDisplaySettings()
        {
            try
            {
                // In a chain setup, the fingerprint label and buttons are hidden, leaving only the
                // face section and the grid.
                if (CompanySetup.IsChain)
                {
                    _fingerText.Hide();
                    _closeButton.Hide();
                    _openButton.Hide();
                }

                UpdateOpenedAttendancesGrid();
                // Each combo entry is the controller title plus "; " plus the Ip field read from
                // the JSON of its ConnectionProperties.
                _controllers = GetControllersForCurrentOrganization();

                foreach (var controller in _controllers)
                {
                    var properties =
                        JsonConvert.DeserializeObject<HikvisonControllerConnectionProperties>(Convert.ToString(controller.ConnectionProperties));

                    _controllerSelectionBox.Items.Add(controller.Title + "; " + properties.Ip);
                }

                // Visibility is set after the combo box is filled, so the list is already
                // populated when it appears.
                ShowOrHideFaceButtons();

                // With nothing saved, there is no selection to restore and no connection check
                // runs.
                if (SettingsTimeControlCache.Instance.Cache.List.Count == 0)
                    return;

                // The saved string uses the same "Title; Ip" text, so it selects the entry that
                // matches when that controller is listed with the same title and IP.
                _controllerSelectionBox.SelectedItem =
                    SettingsTimeControlCache.Instance.Cache.List.FirstOrDefault();
                CheckConnectionWithSelectedController(_controllerSelectionBox.SelectedItem.ToString());
            }
            catch (Exception exception)
            {
                NLogger.Log.Error($"[TimeControlUserControl:SetupItemsDisplaySettings] Error: {exception}");
            }
        }

        /// <summary>
        /// Only a checked box shows the selector, the save button, the label and the separator; the
        /// status glyph stays as the last check left it. An unchecked box hides all of these,
        /// clears the saved choice and unsubscribes the card handler, so card events no longer
        /// reach TimeControlService.
        /// </summary>
        private void ShowOrHideFaceButtons()
        {
            if (_useFaceControllerCheckBox.Checked == true)
                {
                    _controllerSelectionBox.Show();
                    _saveButton.Show();
                    _controllerIpLabel.Show();
                    _stripText2.Show();
                }
                else
                {
                    _connectionStatus.Hide();
                    _controllerSelectionBox.Hide();
                    _saveButton.Hide();
                    _controllerIpLabel.Hide();
                    _stripText2.Hide();
                    SettingsTimeControlCache.Instance.Cache.Clear();
                    // The unsubscribe happens only when a worker exists; the worker itself is not
                    // disposed here.
                    if (BiometricPlugin.ScanerWorker != null)
                    BiometricPlugin.ScanerWorker.CardRolled -= BiometricPlugin.TimeControlService.OnCardRolled;
                }
        }

        /// <summary>
        /// Wraps ShowOrHideFaceButtons so that an exception during the toggle is logged instead of
        /// propagating from the event.
        /// </summary>
        private void UseFaceControllerCheckBox_CheckedChange(object sender, EventArgs e)
        {
            try
            {
                
                ShowOrHideFaceButtons();
            }
            catch (Exception exception)
            {
                NLogger.Log.Error($"[TimeControlUserControl:UseFaceControllerCheckBox_CheckedChange] Error: {exception}");
            }
        }

        /// <summary>
        /// Resolves a chain of lookups: the organization whose ExtId equals the configured GuidOrg,
        /// then the first org unit of that organization, then that unit's controllers of the one
        /// model value in the filter. A failed lookup or an exception returns null.
        /// </summary>
        private List<Controller> GetControllersForCurrentOrganization()
        {
            try
            {
                var organization = _apiClient
                    .GetOrganization()
                    .FirstOrDefault(o => o.ExtId == SettingsLoader.Instance.GuidOrg);

                if (organization == null)
                {
                    NLogger.Log.Error($"[TimeControlUserControl:GetControllersForCurrentOrganization] Failed to get organization by external id {SettingsLoader.Instance.GuidOrg}");
                    return null;
                }

                var orgUnit = _apiClient.GetOrgUnit()
                    .FirstOrDefault(u => u.Org == organization.Id);

                if (orgUnit == null)
                {
                    NLogger.Log.Error($"[TimeControlUserControl:GetControllersForCurrentOrganization] Failed to get orgunit by organization id {organization.Id}");
                    return null;
                }

                // The list is filtered on ControllerModel, so any controller of another model in
                // the same unit is not offered.
                var controllers = _apiClient.GetControllers()
                    .Where(c => c.OrgUnit == orgUnit.Id && c.ControllerModel == ControllerModelEnum.FingerVeinScanner_Hikvision_DS_K1T671_Series)
                    .ToList();

                return controllers;
            }
            catch (Exception exception)
            {
                NLogger.Log.Error($"[TimeControlUserControl:GetControllersForCurrentOrganization] Error: {exception}");
                return null;
            }
        }

        /// <summary>
        /// Finds the controller named by a combo entry, connects to it and colours the status glyph
        /// green or red according to the result.
        /// </summary>
        private void CheckConnectionWithSelectedController(string deviceMain)
        {
            try
            {
                // The title is the text before the last ';'. For example, an entry built from the
                // title "A;B" reads "A;B; <ip>", and cutting it at the last ';' gives back "A;B".
                var controller =
                    _controllers.FirstOrDefault(c => c.Title == deviceMain.Substring(0, deviceMain.LastIndexOf(';')));

                var properties =
                    JsonConvert.DeserializeObject<HikvisonControllerConnectionProperties>(Convert.ToString(controller.ConnectionProperties));

                var client = new Client(properties.Ip, properties.WebPort, properties.Login, properties.Pass);

                // ConnectDevice runs synchronously on the calling thread, which here is the UI
                // thread during setup or save.
                var isCconnect = client.ConnectDevice();

                if (isCconnect)
                {
                    NLogger.Log.Info($"[TimeControlUserControl:CheckConnectionWithSelectedController] Controller {properties.Ip}:{properties.WebPort} connected!");
                    _connectionStatus.ForeColor = Color.Green;
                    _connectionStatus.Show();
                }
                else
                {
                    NLogger.Log.Error($"[TimeControlUserControl:CheckConnectionWithSelectedController] Controller {properties.Ip}:{properties.WebPort} is offline!");
                    _connectionStatus.ForeColor = Color.Red;
                    _connectionStatus.Show();
                }
            }
            catch (Exception exception)
            {
                NLogger.Log.Error($"[TimeControlUserControl:CheckConnectionWithSelectedController] Error: {exception}");
            }
        }

        /// <summary>
        /// Saves the selected entry as the single saved choice, checks the connection, and replaces
        /// the scanner worker with one built for that controller.
        /// </summary>
        private void ClickOnSaveButton(object sender, EventArgs e)
        {
            try
            {
                if (_controllerSelectionBox.SelectedItem == null)
                {
                    MessageBox.Show(Resources.NotSelectedController, Resources.ProductName);
                    NLogger.Log.Error("[TimeControlUserControl:ClickOnSaveButton] Failed to save timecontrol settings - controller is not selected");
                    return;
                }

                var settingsToSerialize = _controllerSelectionBox.SelectedItem.ToString();

                // Clearing before adding leaves exactly one string in the list. That string is
                // what SetupItemsDisplaySettings restores, and its count sets the checkbox's
                // initial state.
                SettingsTimeControlCache.Instance.Cache.Clear();
                SettingsTimeControlCache.Instance.Cache.Add(settingsToSerialize);

                // The worker below is created whether or not this check succeeds; the result only
                // changes the glyph colour.
                CheckConnectionWithSelectedController(settingsToSerialize);

                var controller =
                    _controllers.FirstOrDefault(c => c.Title == settingsToSerialize.Substring(0, settingsToSerialize.LastIndexOf(';')));

                var properties =
                    JsonConvert.DeserializeObject<HikvisonControllerConnectionProperties>(Convert.ToString(controller.ConnectionProperties));
                // An existing worker is released and replaced, so the worker listens to the
                // controller saved last.
                BiometricPlugin.ScanerWorker?.Dispose();
                BiometricPlugin.ScanerWorker = new ScanerWorker(properties);
                // The handler is removed before it is added, so it is subscribed only once.
                BiometricPlugin.ScanerWorker.CardRolled -= BiometricPlugin.TimeControlService.OnCardRolled;
                BiometricPlugin.ScanerWorker.CardRolled += BiometricPlugin.TimeControlService.OnCardRolled;
            }
            catch (Exception exception)
            {
                NLogger.Log.Error($"[TimeControlUserControl:ClickOnSaveButton] Error: {exception}");
            }
        }

        /// <summary>
        /// Runs on a pool thread. It shows the yes/no confirmation through UiDispatcher and, if
        /// confirmed, shows the finger window in open mode (true), then refreshes the grid.
        /// </summary>
        private void OpenAttendanceByFingerClick()
        {
            var result = UiDispatcher.DispatcherCallback(() =>
            {
                var yesNoDialog = new OpenCloseAttendanceYesNoDialog(Resources.OpenContent)
                {
                    AllowsTransparency = true,
                    Topmost = true,
                    Owner = null
                };

                yesNoDialog.ShowDialog();
                return yesNoDialog.DialogResult;
            });

            // A declined confirmation ends the method without showing the finger window or
            // refreshing the grid.
            if (!result) return;

            UiDispatcher.DispatcherCallback(() =>
            {
                var openCloseWithFingerWindow = new OpenCloseWithFinger(true)
                {
                    AllowsTransparency = true,
                    Topmost = true,
                    Owner = null
                };

                // ShowDialog inside the callback runs on the UI dispatcher; the grid refresh comes
                // after this call.
                openCloseWithFingerWindow.ShowDialog();
            });

            // This runs on the pool thread, so the grid refresh is marshalled to the UI thread.
            BeginInvoke(new Action(UpdateOpenedAttendancesGrid));
        }

        /// <summary>
        /// Mirrors OpenAttendanceByFingerClick, but uses the close prompt text and opens the finger
        /// window in close mode (false).
        /// </summary>
        private void CloseAttendanceByFingerClick()
        {
            var result = UiDispatcher.DispatcherCallback(() =>
            {
                var yesNoDialog = new OpenCloseAttendanceYesNoDialog(Resources.CloseContent)
                {
                    AllowsTransparency = true,
                    Topmost = true,
                    Owner = null
                };

                yesNoDialog.ShowDialog();
                return yesNoDialog.DialogResult;
            });

            // As in the open path, declining skips both the finger window and the refresh.
            if (!result) return;

            UiDispatcher.DispatcherCallback(() =>
            {
                var openCloseWithFingerWindow = new OpenCloseWithFinger(false)
                {
                    AllowsTransparency = true,
                    Topmost = true,
                    Owner = null
                };

                openCloseWithFingerWindow.ShowDialog();
            });

            // As in the open path, the grid refresh is marshalled to the UI thread.
            BeginInvoke(new Action(UpdateOpenedAttendancesGrid));
        }
    }
}
