/*
 * Shows a grid of the back office's non-deleted roles with their biometric mode, attendance-limit
 * flag and maximum duration, and writes edits back to the biometric server. The constructor checks
 * server registration and builds the grid. It then posts a record for each local role the server
 * lacks, and after that fills the grid from the server's records. Row positions are tied to local
 * role ids through _rolesMap. The save handler reads that map to find each row's server record,
 * copy its identity fields and patch the edited values. Errors are logged and shown in message
 * boxes rather than thrown.
 */
using Biometric.ApiClient;
using Biometric.ApiClient.Models;
using Biometric.Back.Helpers;
using Newtonsoft.Json;
using Resto.Data;
using Resto.Framework.Data;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Biometric.Back.Mods
{
    /// <summary>
    /// Контроллер для отрисовки GUI списка режимов ролей
    /// </summary>
    public class ModsUserControl : UserControl
    {
        /// <summary>
        /// Информация о ролях
        /// </summary>
        protected static DataGridView _grid;

        /// <summary>
        /// Material flow layout panel
        /// </summary>
        protected static FlowLayoutPanel _panel;

        protected static TextBox _searchBox;

        protected static ComboBox _departmentCombo;

        /// <summary>
        /// Maps a grid row index to the local role id shown in that row. FillRoleModes rebuilds it
        /// together with the rows, and ClickOnSaveButton uses it to find each row's server record.
        /// The user can't add, delete or sort rows, so indexes stay aligned between fill and save.
        /// </summary>
        private Dictionary<int, Guid> _rolesMap;

        private BiometricApiClient _apiClient;

        public ModsUserControl()
        {
            // Without registration the constructor stops here, so this instance creates no grid,
            // client or role map and loads nothing.
            if (!Helper.IsServerRegistred())
            {
                NLogger.Log.Error("[ModsUserControl] Server is not registred on biometric server");
                MessageBox.Show(Properties.Resources.ServerNotReg, "Biometric");
                return;
            }
            Initialize();
            // The client is built from the settings singleton's address, timeout and credentials,
            // and every later call in this control reuses it.
            _apiClient = new BiometricApiClient(Settings.SettingsLoader.Instance.ServerAddress, Settings.SettingsLoader.Instance.Timeout, Settings.SettingsLoader.Instance.Login, Settings.SettingsLoader.Instance.Pas);
            _rolesMap = new Dictionary<int, Guid>();
            // Must run before FillRoleModes: every active role gets a server record first, and
            // FillRoleModes skips roles that still have none. An exception thrown here, such as
            // a missing organization, is logged and shown.
            try
            {
                UpdateRolesOnBiometricServer();
            }
            catch (Exception ex)
            {
                NLogger.Log.Error($"[ModsUserControl] Error: {ex}");
                MessageBox.Show(ex.Message, "Biometric");
            }
            // Runs even when the server update threw, so the grid still shows whatever roles
            // already have server records.
            FillRoleModes();
            NLogger.Log.Info("[ModsUserControl] Created!");
        }

        /// <summary>
        /// Создает новый <see cref="FlowLayoutPanel"/> и<see cref="DataGridView"/>
        /// </summary>
        private void Initialize()
        {
            try
            {
                _panel = new FlowLayoutPanel()
                {
                    Dock = DockStyle.Top,
                    AutoSize = true,
                    AutoSizeMode = AutoSizeMode.GrowAndShrink,
                    WrapContents = true,
                    FlowDirection = FlowDirection.LeftToRight
                };
                // The save button is the only control on the top panel, and its click patches
                // every grid row.
                var _saveButton = new Button() { Text = "🖫" };
                _saveButton.Click += ClickOnSaveButton;

                _grid = new DataGridView()
                {
                    Dock = DockStyle.Fill,
                    BackgroundColor = SystemColors.Control,
                    AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells,
                    AllowUserToAddRows = false,
                    AllowUserToDeleteRows = false,
                };
                _grid.Columns.Add(new DataGridViewTextBoxColumn()
                {
                    Name = "Role",
                    HeaderText = Properties.Resources.Position,
                    ReadOnly = true,
                    SortMode = DataGridViewColumnSortMode.NotSortable,
                });
                // The choices are the Mode enum names in declaration order. FillRoleModes selects
                // item (int)mode - 1, so a mode with numeric value 1 shows the first name. On
                // save, the text TimeControl maps back to Mode.TimeControl and any other name maps
                // to Mode.Main.
                _grid.Columns.Add(new DataGridViewComboBoxColumn()
                {
                    Name = "Mode",
                    HeaderText = Properties.Resources.Mode,
                    DataSource = Enum.GetNames(typeof(Mode)).ToArray(),
                    SortMode = DataGridViewColumnSortMode.NotSortable,
                });
                _grid.Columns.Add(new DataGridViewCheckBoxColumn()
                {
                    Name = "UseLimitAttendanceDuration",
                    HeaderText = Properties.Resources.UseLimitAttendanceDuration,
                    SortMode = DataGridViewColumnSortMode.NotSortable,
                });
                _grid.Columns.Add(new DataGridViewTextBoxColumn()
                {
                    Name = "MaximumAttndanceDuration",
                    HeaderText = Properties.Resources.MaximumAttndanceDuration,
                    SortMode = DataGridViewColumnSortMode.NotSortable,
                });

                _panel.Controls.Add(_saveButton);
                Controls.Add(_grid);
                Controls.Add(_panel);
                Dock = DockStyle.Fill;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                NLogger.Log.Error($"[ModsUserControl:Initialize] Error: {ex}", Properties.Resources.ProductName);
            }
        }

        /// <summary>
        /// Обрабатывает клик по кнопке сохранения изменений - обновляет информацию о ролях на сервере Biometric
        /// </summary>
        private void ClickOnSaveButton(object sender, EventArgs e)
        {
            try
            {
                NLogger.Log.Info("[ModsUserControl:ClickOnSaveButton] Trying to save role modes");
                // Server records are fetched again on each save, so the patch copies their current
                // Id, Org and IsDeleted.
                var rolesOnBiometricServer = _apiClient.GetRoles(false);
                var allRoles = EntityManager.INSTANCE.GetAll<Role>().Where(u => !u.Deleted);
                bool anyFailed = false;
                for (int rowIndex = 0; rowIndex < _grid.Rows.Count; rowIndex++)
                {
                    var row = _grid.Rows[rowIndex];
                    // The row index is the key into _rolesMap, and the server record is matched by
                    // ExtId. If none matches, oldModel is null and reading oldModel.Id throws. The
                    // outer catch then ends the save, and rows patched before it stay saved.
                    var id = _rolesMap[rowIndex];
                    var oldModel = rolesOnBiometricServer.FirstOrDefault(r => r.ExtId == id);
                    var modeCell = (DataGridViewComboBoxCell)row.Cells["Mode"];
                    // Identity fields come from the server record, and only the flag, duration and
                    // mode come from the row. Duration text that isn't an integer, such as 1.5,
                    // makes Convert.ToInt32 throw, which also stops the loop through the outer
                    // catch.
                    var model = new RoleModel()
                    {
                        Id = oldModel.Id,
                        ExtId = oldModel.ExtId,
                        IsDeleted = oldModel.IsDeleted,
                        LimitAttendanceDuration = Convert.ToBoolean(row.Cells["UseLimitAttendanceDuration"].Value.ToString()),
                        MaxAttendanceDuration = Convert.ToInt32(row.Cells["MaximumAttndanceDuration"].Value.ToString()),
                        Org = oldModel.Org,
                        Mode = modeCell.Value.ToString() == "TimeControl" ? Mode.TimeControl : Mode.Main,
                    };
                    bool success = _apiClient.TryPatchRole(oldModel.Id, model);
                    // A failed patch is logged and skipped, and the user is told that not all
                    // roles were saved.
                    if (!success)
                    {
                        NLogger.Log.Error($"[ModsUserControl:ClickOnSaveButton] Failed to update role " + JsonConvert.SerializeObject(model));
                        anyFailed = true;
                        continue;
                    }
                    NLogger.Log.Info($"[ModsUserControl:ClickOnSaveButton] Role with id {model.ExtId} was updated!");
                }
                // A success message is shown only when every row was patched; otherwise ErrorSend
                // is shown instead.
                if (anyFailed)
                {
                    MessageBox.Show(Properties.Resources.ErrorSend);
                    return;
                }
                NLogger.Log.Info("[ModsUserControl:ClickOnSaveButton] Changes saved!");
                MessageBox.Show(Properties.Resources.SettingsApplied);
            }
            catch(Exception ex)
            {
                NLogger.Log.Error($"[ModsUserControl:ClickOnSaveButton] Error: {ex}");
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Обновляет информацию о ролях на сервере Biometric. Для недостающих ролей создаются записи в биометрии
        /// </summary>
        private void UpdateRolesOnBiometricServer()
        {
            // Only non-deleted local roles are considered, and each is matched to a server record
            // whose ExtId equals the local role id.
            var allRoles = EntityManager.INSTANCE.GetAll<Role>().Where(u => !u.Deleted);
            // The organization whose ExtId equals the configured GuidOrg supplies the Org id for
            // new records. Without it nothing can be posted, so the method throws and the
            // constructor's catch reports it.
            var currentOrgData = _apiClient.GetOrganization().FirstOrDefault(o => o.ExtId == Settings.SettingsLoader.Instance.GuidOrg);
            if (currentOrgData == null)
            {
                throw new Exception($"Failed to find organization with external id {Settings.SettingsLoader.Instance.GuidOrg}!");
            }
            var rolesOnBiometricServer = _apiClient.GetRoles(false);
            foreach (var role in allRoles)
            {
                var rbm = rolesOnBiometricServer.FirstOrDefault(r => r.ExtId == role.Id);
                // Existing server records are left as they are. Only missing roles are posted,
                // with TimeControl mode, no duration limit and a maximum of 0.
                if (rbm == null)
                {
                    var model = new RoleModel()
                    {
                        ExtId = role.Id,
                        IsDeleted = false,
                        LimitAttendanceDuration = false,
                        MaxAttendanceDuration = 0,
                        Mode = Mode.TimeControl,
                        Org = currentOrgData.Id,
                    };
                    // A failed post is logged and the loop moves on. That role then has no record,
                    // and FillRoleModes leaves it out of the grid.
                    bool success = _apiClient.TryPostRole(model);
                    if (!success)
                    {
                        NLogger.Log.Error($"[ModsUserControl:UpdateRolesOnBiometricServer] Failed to post role " + JsonConvert.SerializeObject(model));
                        continue;
                    }
                    NLogger.Log.Info($"[ModsUserControl:UpdateRolesOnBiometricServer] Role with id {model.ExtId} was created");
                }
            }
        }

        /// <summary>
        /// Заполняет таблицу ролей и их режимов биометрии
        /// </summary>
        private void FillRoleModes()
        {
            try
            {
                // Both are cleared together so that row indexes restart at 0 in step with the map
                // keys.
                _grid.Rows.Clear();
                _rolesMap.Clear();
                // Rows are ordered by local name, so only _rolesMap links a row to its role.
                var allRoles = EntityManager.INSTANCE.GetAll<Role>().Where(u => !u.Deleted).OrderBy(r => r.NameLocal);
                var rolesOnBiometricServer = _apiClient.GetRoles(false);
                foreach (var role in allRoles)
                {
                    var rbm = rolesOnBiometricServer.FirstOrDefault(r => r.ExtId == role.Id);
                    if (rbm == null)
                    {
                        NLogger.Log.Error($"[ModsUserControl:FillRoleModes] Role with id {role.Id} is missing on server");
                        continue;
                    }
                    // The index returned by Add becomes the map key, which keeps row n paired with
                    // the role shown in it.
                    var rowIndex = _grid.Rows.Add();
                    var row = _grid.Rows[rowIndex];
                    var modeComboBox = (DataGridViewComboBoxCell)row.Cells["Mode"];
                    row.Cells["Role"].Value = role.NameLocal;
                    modeComboBox.Value = modeComboBox.Items[(int)rbm.Mode - 1];
                    row.Cells["UseLimitAttendanceDuration"].Value = rbm.LimitAttendanceDuration;
                    row.Cells["MaximumAttndanceDuration"].Value = rbm.MaxAttendanceDuration;
                    _rolesMap.Add(rowIndex, role.Id);
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged, and rows added before the failure stay in the grid with
                // their map entries.
                NLogger.Log.Error($"[ModsUserControl:FillRoleModes] Error: {ex}");
            }
        }
    }
}
