/*
 * WPF user control code-behind; the constructor calls InitializeComponent to create its
 * XAML-declared controls.
 */
using System.Windows.Controls;

namespace Biometric.Application.UI.View.Login;

public partial class TerminalGroupSelectionItemView : UserControl
{
    public TerminalGroupSelectionItemView()
    {
        InitializeComponent();
    }
}
