/*
 * Code-behind for a WPF user control; InitializeComponent loads the content declared in its XAML
 * file.
 */
using System.Windows.Controls;

namespace Biometric.Application.UI.View.Notifications;

public partial class InternalNotificationItemView : UserControl
{
    public InternalNotificationItemView()
    {
        InitializeComponent();
    }
}
