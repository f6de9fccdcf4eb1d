/*
 * WPF user control code-behind; construction runs InitializeComponent to build the controls
 * declared in XAML.
 */
using System.Windows.Controls;

namespace Biometric.Application.UI.View.Settings
{
    public partial class MobileSettingsTabView : UserControl
    {
        public MobileSettingsTabView()
        {
            InitializeComponent();
        }
    }
}
