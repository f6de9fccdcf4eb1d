/*
 * Adds a time-control tab to the back-office plugin UI. CreateControl builds the user control and
 * the controller bound to it; LoadData then asks that controller to load, so it must follow
 * CreateControl, which sets the Controller field.
 */
using Resto.BackApi.Core;
using System.Windows.Forms;
using Biometric.Back.Properties;

namespace Biometric.Back.TimeControl
{
    public class TimeControlTabPage : PluginTabPageBase
    {
        private BiometricController Controller;
        public TimeControlTabPage()
            : base(Resources.TimeControlTabPageTitle)
        {
        }

        public override UserControl CreateControl()
        {
            var control = new TimeControlUserControl();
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
            return "LormeDor_Biometric_TimeControlTabPage";
        }

        public override bool Closed(UserControl control)
        {
            return base.Closed(control);
        }

    }
}
