/*
 * Adds a read-only devices tab to the host's back office. The control's constructor does all the
 * loading: it checks server registration, then fetches organisations, org units and controllers
 * from the biometric server. It keeps only the controllers whose org unit belongs to the
 * organisation matching the saved guid. The tab page pairs that control with a
 * BiometricController, which LoadData then drives.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Biometric.ApiClient;
using Biometric.Back.Helpers;
using Biometric.Back.Properties;
using Biometric.Back.Settings;
using Resto.BackApi.Core;

namespace Biometric.Back.Controllers
{
    /// <summary>
    /// The devices tab: the biometric server's devices of this organisation.
    /// </summary>
    public class ControllersTabPage : PluginTabPageBase
    {
        /// <summary>
        /// This is set by CreateControl, so the host must call CreateControl before LoadData, which
        /// would otherwise throw NullReferenceException.
        /// </summary>
        private BiometricController Controller;

        public ControllersTabPage() : base(Resources.Devices)
        {
        }

        public override UserControl CreateControl()
        {
            var control = new ControllersUserControl();
            Controller = new BiometricController(control);
            return control;
        }

        public override bool LoadData(UserControl control)
        {
            Controller.OnLoadData();
            return true;
        }

        public override string GetTabPageId()
        {
            return "LormeDor_Biometric_DevicesTabPage";
        }

        public override bool Closed(UserControl control)
        {
            return base.Closed(control);
        }
    }

    public class ControllersUserControl : UserControl
    {
        public ControllersUserControl()
        {
            // An unregistered server makes the constructor return early, leaving the control
            // without a grid.
            if (!Helper.IsServerRegistred())
            {
                NLogger.Log.Error("[ControllersUserControl] Server is not registred on biometric server");
                MessageBox.Show(Resources.ServerNotReg, Resources.ProductName);
                return;
            }

            var grid = new DataGridView
            {
                Dock = DockStyle.Fill,
                ReadOnly = true,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells
            };
            grid.Columns.Add("Title", Resources.Devices);
            grid.Columns.Add("Model", Resources.Mode);
            grid.Columns.Add("Connection", Resources.ConnectionProperties);
            try
            {
                var apiClient = new BiometricApiClient(SettingsLoader.Instance.ServerAddress, SettingsLoader.Instance.Timeout,
                    SettingsLoader.Instance.Login, SettingsLoader.Instance.Pas);
                // The organisation is matched by its external id against the saved guid, and its
                // org unit ids then decide which controllers are listed.
                var organization = apiClient.GetOrganization().FirstOrDefault(o => o.ExtId == SettingsLoader.Instance.GuidOrg);
                var orgUnits = apiClient.GetOrgUnit().Where(u => u.Org == organization?.Id).Select(u => u.Id).ToList();
                foreach (var controller in apiClient.GetControllers().Where(c => orgUnits.Contains(c.OrgUnit)))
                {
                    // Convert.ToString turns a null ConnectionProperties into an empty string
                    // instead of throwing.
                    grid.Rows.Add(controller.Title, controller.ControllerModel, Convert.ToString(controller.ConnectionProperties));
                }
            }
            catch (Exception ex)
            {
                // A failed fetch is only logged, and the grid is still shown with whatever rows
                // were added before the failure.
                NLogger.Log.Error($"[ControllersUserControl] Error: {ex}");
            }
            Controls.Add(grid);
            Dock = DockStyle.Fill;
        }
    }
}
