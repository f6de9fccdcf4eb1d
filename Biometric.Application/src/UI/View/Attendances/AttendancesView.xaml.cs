/*
 * Code-behind for a WPF user control; InitializeComponent creates the controls declared in XAML.
 */
using System.Windows.Controls;

namespace Biometric.Application.UI.View.Attendances;

public partial class AttendancesView : UserControl
{
    public AttendancesView()
    {
        InitializeComponent();
    }
}
