/*
 * WPF user control code-behind that creates its XAML-defined elements on construction.
 */
using System.Windows.Controls;

namespace Biometric.Application.UI.View;

public partial class NotificationsView : UserControl
{
    public NotificationsView()
    {
        InitializeComponent();
    }
}
