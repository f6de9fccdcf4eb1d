/*
 * Code-behind for a WPF user control that builds its element tree from the XAML markup when
 * constructed.
 */
using System.Windows.Controls;

namespace Biometric.Application.UI.View.Settings
{
    public partial class SettingsView : UserControl
    {
        public SettingsView()
        {
            InitializeComponent();
        }
    }
}
