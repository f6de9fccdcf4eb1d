/*
 * Connection settings tab page. CreateControl builds the user control and its BiometricController,
 * and LoadData then starts the controller's background work and always reports success. Because
 * Controller is assigned only in CreateControl, LoadData depends on CreateControl having run
 * first.
 */
using Resto.BackApi.Core;
using System.Windows.Forms;

namespace Biometric.Back
{
    public class CoreSettingsTabPage : PluginTabPageBase
    {
        private BiometricController Controller;

        public CoreSettingsTabPage() : base(Properties.Resources.ConnectionProperties)
        {
        }

        public override UserControl CreateControl()
        {
            var userControl = new CoreSettingsUserControl();
            Controller = new BiometricController(userControl);

            return userControl;
        }

        public override bool LoadData(UserControl control)
        {
            Controller.OnLoadData();
            return true;
        }

        public override string GetTabPageId()
        {
            // A fixed id that the host uses to identify this tab page.
            return "LormeDor_Biometric_Settings";
        }

        public override bool Closed(UserControl control)
        {
            return base.Closed(control);
        }
    }
}
