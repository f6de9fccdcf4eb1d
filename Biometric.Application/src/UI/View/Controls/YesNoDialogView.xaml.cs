/*
 * Code-behind for a WPF user control, loading its XAML-declared elements when constructed.
 */
using System.Windows.Controls;

namespace Biometric.Application.UI.View.Controls;

public partial class YesNoDialogView : UserControl
{
    public YesNoDialogView()
    {
        InitializeComponent();
    }
}
