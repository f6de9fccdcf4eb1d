/*
 * WPF user control code-behind whose only work is loading its XAML layout on construction.
 */
using System.Windows.Controls;

namespace Biometric.Application.UI.View.Controllers;

public partial class ButtonConfigItemView : UserControl
{
    public ButtonConfigItemView()
    {
        InitializeComponent();
    }
}
