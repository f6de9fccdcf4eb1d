/*
 * Code-behind for a WPF user control, built from its XAML definition by InitializeComponent.
 */
using System.Windows.Controls;

namespace Biometric.Application.UI.View;

public partial class InternalEmployeeAuthView : UserControl
{
    public InternalEmployeeAuthView()
    {
        InitializeComponent();
    }
}
