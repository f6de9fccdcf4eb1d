/*
 * Code-behind for a WPF window; the constructor loads the window's XAML-declared content via
 * InitializeComponent.
 */
using System.Windows;

namespace Biometric.Application.UI.View.Dialog;

public partial class DialogWindow : Window
{
    public DialogWindow()
    {
        InitializeComponent();
    }
}
