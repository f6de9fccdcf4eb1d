using Biometric.Back.Employees;
using Resto.BackApi.Core;
using System.Windows.Forms;
using Biometric.Back.Properties;

namespace Biometric.Back.Employees
{
    public class EmployeeTabPage : PluginTabPageBase
    {
        public EmployeeTabPage() : base(Resources.EmployeeFace)
        {
        }

        public override UserControl CreateControl()
        {
            return new EmployeeTabControl();
        }

        public override bool LoadData(UserControl control)
        {
            return true;
        }

        public override string GetTabPageId()
        {
            return "BeOpen_Biometric_Face_New";
        }

        public override bool Closed(UserControl control)
        {
            return base.Closed(control);
        }
    }
}
