/*
 * Registers the employees tab, pairing its control with a BiometricController that drives data
 * loading.
 */
using Biometric.Back.Controllers;
using Resto.BackApi.Core;
using System.Windows.Forms;
using Biometric.Back.Properties;

namespace Biometric.Back.Employees
{
    public class EmployeesTabPage : PluginTabPageBase
    {
        BiometricController Controller;

        public EmployeesTabPage() : base(Resources.Employees)
        {
        }

        public override UserControl CreateControl()
        {
            var control = new EmployeesUserControl();
            Controller = new BiometricController(control);
            return control;
        }

        public override bool LoadData(UserControl control)
        {
            // Relies on CreateControl having run first, since Controller is only assigned there.
            Controller.OnLoadData();
            return true;
        }

        public override string GetTabPageId()
        {
            return "BeOpen_Biometric";
        }

        public override bool Closed(UserControl control)
        {
            return base.Closed(control);
        }
    }
}
