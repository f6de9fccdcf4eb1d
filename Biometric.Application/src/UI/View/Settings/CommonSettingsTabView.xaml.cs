/*
 * Code-behind for a WPF user control whose constructor loads its XAML-declared layout through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace Biometric.Application.UI.View.Settings
{
    public partial class CommonSettingsTabView : UserControl
    {
        public CommonSettingsTabView()
        {
            InitializeComponent();
        }
    }
}
