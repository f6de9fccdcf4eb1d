/*
 * Shows a two-column checklist of biometric integration status, with buttons to refresh it and to
 * ask the biometric server to update licences. Initialize builds a header panel with the
 * organization name and number from Helper.GetOrgInfo, adds the grid and buttons, and fills the
 * grid once. FillMonitoring rewrites eight fixed rows. It finds this iiko server among the
 * biometric server's registered servers by address, and asks the iiko server's licence API for
 * three counts. The orgNumber read during Initialize is the id that UpdateLicenses sends.
 */
using Biometric.ApiClient;
using Biometric.ApiClient.Models;
using Biometric.Back.Helpers;
using Biometric.Back.Properties;
using Biometric.Back.Settings;
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Windows.Forms;

namespace Biometric.Back.Mods
{
    /// <summary>
    /// Контроллер для отрисовки GUI мониторинга состояния биометрии
    /// </summary>
    public class MonitoringUserControl : UserControl
    {
        /// <summary>
        /// Информация о состоянии биометрии
        /// </summary>
        protected static DataGridView _grid;

        /// <summary>
        /// Material flow layout panel
        /// </summary>
        protected static FlowLayoutPanel _panel;

        protected static TextBox _searchBox;

        protected static ComboBox _departmentCombo;

        /// <summary>
        /// Filled from Helper.GetOrgInfo during Initialize and used in the header labels.
        /// FillMonitoring later overwrites orgName from the matching server entry, which doesn't
        /// change labels already created.
        /// </summary>
        private string orgName;
        /// <summary>
        /// Stays 0 when the organization lookup throws or returns null, and is then 0 in both the
        /// header label and the UpdateLicenses request.
        /// </summary>
        private int orgNumber;

        public MonitoringUserControl()
        {
            // An unregistered server gets only the message box: the constructor returns before
            // Initialize, so this control stays empty.
            if (!Helper.IsServerRegistred())
            {
                NLogger.Log.Error("[EmployeeTabControl] Server is not registred on biometric server");
                MessageBox.Show(Properties.Resources.ServerNotReg, Resources.ProductName);
                return;
            }

            Initialize();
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
                    AutoSizeMode = AutoSizeMode.GrowAndShrink,
                    WrapContents = true,
                    FlowDirection = FlowDirection.LeftToRight
                };

                _grid = new DataGridView()
                {
                    Dock = DockStyle.Fill,
                    BackgroundColor = SystemColors.Control,
                    ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize,
                    AllowUserToAddRows = false,
                    AllowUserToDeleteRows = false,
                    AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCellsExceptHeaders
                };
                // The organization lookup has its own catch, so a failure there only leaves the
                // name empty and the number 0 while the rest of the tab is still built.
                try
                {
                    Organization org = Helper.GetOrgInfo();
                    if (org != null)
                    {
                        orgName = org.Title;
                        orgNumber = org.Id;
                    }
                }
                catch (Exception ex)
                {
                    NLogger.Log.Error(ex);
                }
                var button = new Button() { Text = "↻" };
                var update = new Button() { Text = Properties.Resources.UpdateLicenses, Width = 150};

                _panel.Controls.Add(new Label() { Text = Resources.OrgName + " " + orgName, Anchor = AnchorStyles.None, Width = 2300 });
                _panel.Controls.Add(new Label() { Text = $"{Resources.OrgNumber} {orgNumber}", Anchor = AnchorStyles.None, Width = 2300 });
                _panel.Controls.Add(button);
                _panel.Controls.Add(update);

                _grid.Columns.Add(new DataGridViewTextBoxColumn()
                {
                    Name = "Сheck",
                    HeaderText = Resources.Сheck,
                    ReadOnly = true,
                    AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCellsExceptHeader,
                    SortMode = DataGridViewColumnSortMode.NotSortable
                });
                _grid.Columns.Add(new DataGridViewTextBoxColumn()
                {
                    Name = "Status",
                    HeaderText = Resources.Status,
                    ReadOnly = true,
                    Width = 370,
                    DefaultCellStyle = new DataGridViewCellStyle { WrapMode=DataGridViewTriState.True },
                    SortMode = DataGridViewColumnSortMode.NotSortable
                });

                Controls.Add(_grid);
                Controls.Add(_panel);
                Dock = DockStyle.Fill;
                // Refresh reruns the whole check, and the grid is cleared and rebuilt each time.
                button.Click += (s, e) => FillMonitoring();
                update.Click += (s, e) => UpdateLicenses();
                // The first fill runs inside Initialize's try. An exception escaping
                // FillMonitoring here is logged, and the grid keeps whatever was already written.
                FillMonitoring();
            }
            catch (Exception ex)
            {
                NLogger.Log.Error(ex);
            }
        }

        /// <summary>
        /// A new client is made on each call from the current settings, and only the boolean result
        /// is reported, with a message box and a log entry.
        /// </summary>
        private void UpdateLicenses()
        {
            BiometricApiClient biometricApiClient = new BiometricApiClient(SettingsLoader.Instance.ServerAddress, SettingsLoader.Instance.Timeout, SettingsLoader.Instance.Login, SettingsLoader.Instance.Pas);
            if (biometricApiClient.TryUpdateLicenses(orgNumber))
            {
                MessageBox.Show(Resources.LicensesCountUpdated, Resources.ProductName);
                NLogger.Log.Info("[MonitoringUserControl] Licenses updated on biometric server");
            }
            else
            {
                MessageBox.Show(Resources.LicensesCountNotUpdated, Resources.ProductName);
                NLogger.Log.Error("[MonitoringUserControl] Failed to update licenes");
            }
        }
        private void FillMonitoring()
        {
            try
            {
                // Eight rows are recreated on every fill: row 0 is registration, rows 1 to 3 are
                // licence counts, 4 is server connection, 5 is login, 6 is chain number and 7 is
                // recent settings changes. Row 3's label is set after row 7's, which doesn't
                // matter because rows are addressed by index.
                _grid.Rows.Clear();
                _grid.Rows.Add(8);
                _grid.Rows[0].Cells["Сheck"].Value = Resources.Registration;
                _grid.Rows[1].Cells["Сheck"].Value = Resources.LicenseFront;
                _grid.Rows[2].Cells["Сheck"].Value = Resources.LicenseBack;
                _grid.Rows[4].Cells["Сheck"].Value = Resources.ServerСonnection;
                _grid.Rows[5].Cells["Сheck"].Value = Resources.IikoLoginRegistation;
                _grid.Rows[6].Cells["Сheck"].Value = Resources.ChainNumber;
                _grid.Rows[7].Cells["Сheck"].Value = Resources.RecentChanges;
                _grid.Rows[3].Cells["Сheck"].Value = Resources.LicenseFace;
                _grid.Rows[7].Cells["Status"].Value = SettingsChanges.RecentLog;
                SettingsData data = SettingsLoader.Instance.Settings;
                BiometricApiClient biometricApiClient = new BiometricApiClient(SettingsLoader.Instance.ServerAddress, SettingsLoader.Instance.Timeout, SettingsLoader.Instance.Login, SettingsLoader.Instance.Pas);
                // Defaults before any call are connection OK and registration Error. A match in
                // the server list turns registration OK, and any exception turns connection to
                // Error in the catch.
                _grid.Rows[4].Cells["Status"].Value = "OK";
                _grid.Rows[4].Cells["Status"].Style.ForeColor = Color.Green;
                _grid.Rows[0].Cells["Status"].Value = "Error";
                _grid.Rows[0].Cells["Status"].Style.ForeColor = Color.Red;
                var servers = biometricApiClient.GetServer();
                var serverAddress = data.IikoServerAddress.ToString();
                int colonCount = 0;
                for (int i = 0; i < serverAddress.Length; i++)
                {
                    if (serverAddress[i] == ':')
                    {
                        colonCount++;
                        if (colonCount == 2)
                        {
                            serverAddress = serverAddress.Substring(0, i);
                        }
                    }
                }
                int org = 0;
                // Comparison is exact string equality with each server's Addr. If several entries
                // match, the last one sets the login and orgName.
                foreach (var item in servers)
                {
                    if (item.Addr == serverAddress)
                    {
                        _grid.Rows[5].Cells["Status"].Value = item.Login;
                        _grid.Rows[0].Cells["Status"].Value = "OK";
                        _grid.Rows[0].Cells["Status"].Style.ForeColor = Color.Green;
                        orgName = item.Title;
                        org = item.Org;
                    }
                }
                _grid.Rows[6].Cells["Status"].Value = Helper.GetOrganizationsCount();
                // Each licence row gets the integer in the body of a GET to the iiko server's
                // licence info endpoint for one moduleId, with a 10-second timeout. The address is
                // joined directly to resto/api, so it must end with a slash. A non-numeric body or
                // a failed request throws and jumps to the catch, leaving later rows empty.
                var frontRequest = WebRequest.CreateHttp(new Uri($"{SettingsLoader.Instance.IikoServerAddress}resto/api/licence/info?moduleId=36029701"));
                frontRequest.Method = "GET";
                frontRequest.ContentType = "application/json";
                frontRequest.Timeout = 10000;
                var frontResponse = (HttpWebResponse)frontRequest.GetResponse();
                string frontBuffer = new StreamReader(frontResponse.GetResponseStream()).ReadToEnd();
                _grid.Rows[1].Cells["Status"].Value = Convert.ToInt32(frontBuffer);
                var backRequest = WebRequest.CreateHttp(new Uri($"{SettingsLoader.Instance.IikoServerAddress}resto/api/licence/info?moduleId=36029602"));
                backRequest.Method = "GET";
                backRequest.ContentType = "application/json";
                backRequest.Timeout = 10000;
                var backResponse = (HttpWebResponse)backRequest.GetResponse();
                string backBuffer = new StreamReader(backResponse.GetResponseStream()).ReadToEnd();
                _grid.Rows[2].Cells["Status"].Value = Convert.ToInt32(backBuffer);
                var faceRequest = WebRequest.CreateHttp(new Uri($"{SettingsLoader.Instance.IikoServerAddress}resto/api/licence/info?moduleId=36050118"));
                faceRequest.Method = "GET";
                faceRequest.ContentType = "application/json";
                faceRequest.Timeout = 10000;
                var faceResponse = (HttpWebResponse)faceRequest.GetResponse();
                string faceBuffer = new StreamReader(faceResponse.GetResponseStream()).ReadToEnd();
                _grid.Rows[3].Cells["Status"].Value = Convert.ToInt32(faceBuffer);
            }
            catch (Exception)
            {
                _grid.Rows[4].Cells["Status"].Value = "Error";
                _grid.Rows[4].Cells["Status"].Style.ForeColor = Color.Red;
                _grid.Rows[0].Cells["Status"].Value = "Error";
                _grid.Rows[0].Cells["Status"].Style.ForeColor = Color.Red;
                var backRequest = WebRequest.CreateHttp(new Uri($"{SettingsLoader.Instance.IikoServerAddress}resto/api/licence/info?moduleId=36029602"));
                backRequest.Method = "GET";
                backRequest.ContentType = "application/json";
                backRequest.Timeout = 10000;
                var backResponse = (HttpWebResponse)backRequest.GetResponse();
                string backBuffer = new StreamReader(backResponse.GetResponseStream()).ReadToEnd();
                _grid.Rows[2].Cells["Status"].Value = Convert.ToInt32(backBuffer);
                var frontRequest = WebRequest.CreateHttp(new Uri($"{SettingsLoader.Instance.IikoServerAddress}resto/api/licence/info?moduleId=36029701"));
                frontRequest.Method = "GET";
                frontRequest.ContentType = "application/json";
                frontRequest.Timeout = 10000;
                var frontResponse = (HttpWebResponse)frontRequest.GetResponse();
                string frontBuffer = new StreamReader(frontResponse.GetResponseStream()).ReadToEnd();
                _grid.Rows[1].Cells["Status"].Value = Convert.ToInt32(frontBuffer);
            }
        }
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // MonitoringUserControl
            // 
            this.Name = "MonitoringUserControl";
            this.ResumeLayout(false);
        }
    }
}
