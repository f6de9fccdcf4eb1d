/*
 * WPF user control whose constructor loads the layout declared in its XAML.
 */
using System.Windows.Controls;

namespace Biometric.Application.UI.View.Settings;

public partial class SystemSettingsTabView : UserControl
{
    public SystemSettingsTabView()
    {
        InitializeComponent();
    }
}
