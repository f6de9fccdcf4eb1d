/*
 * Registers a back-office tab, titled by the Monitoring resource string, that shows biometric
 * monitoring. CreateControl builds a MonitoringUserControl and keeps a BiometricController around
 * it. LoadData calls that controller's OnLoadData and returns true, so CreateControl must have set
 * Controller first.
 */
using Resto.BackApi.Core;
using System.Windows.Forms;

namespace Biometric.Back.Mods
{
    /// <summary>
    /// Класс для регистрации вкладки GUI iikoBack для мониторинга операций биометрии
    /// </summary>
    public class MonitoringTabPage : PluginTabPageBase
    {
        private BiometricController Controller;

        public MonitoringTabPage()
            : base(Properties.Resources.Monitoring)
        {
        }

        public override UserControl CreateControl()
        {
            var modsUserControl = new MonitoringUserControl();
            Controller = new BiometricController(modsUserControl);
            return modsUserControl;
        }

        public override bool LoadData(UserControl control)
        {
            Controller.OnLoadData();
            return true;
        }

        public override string GetTabPageId()
        {
            return "LormeDor_Biometric_MonitoringTabPage";
        }

        public override bool Closed(UserControl control)
        {
            return base.Closed(control);
        }
    }
}
