/*
 * Code-behind for a WPF user control; construction runs InitializeComponent to build its XAML
 * content.
 */
using System.Windows.Controls;

namespace Biometric.Application.UI.View.Controls;

public partial class DateTimePickerView : UserControl
{
    public DateTimePickerView()
    {
        InitializeComponent();
    }
}
