/*
 * Code-behind for a WPF user control that loads its XAML layout when constructed.
 */
using System.Windows.Controls;

namespace Biometric.Application.UI.View.Login;

public partial class TerminalGroupSelectionView : UserControl
{
    public TerminalGroupSelectionView()
    {
        InitializeComponent();
    }
}
