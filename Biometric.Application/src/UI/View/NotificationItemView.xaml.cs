/*
 * WPF user control whose constructor builds the visual tree defined in its XAML markup.
 */
using System.Windows.Controls;

namespace Biometric.Application.UI.View;

public partial class NotificationItemView : UserControl
{
    public NotificationItemView()
    {
        InitializeComponent();
    }
}
