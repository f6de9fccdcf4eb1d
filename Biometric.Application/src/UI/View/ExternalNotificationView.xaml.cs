/*
 * Code-behind for a WPF user control; InitializeComponent loads the layout declared in its XAML.
 */
using System.Windows.Controls;

namespace Biometric.Application.UI.View;

public partial class ExternalNotificationView : UserControl
{
    public ExternalNotificationView()
    {
        InitializeComponent();
    }
}
