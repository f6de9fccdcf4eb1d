/*
 * WPF user control whose constructor builds the element tree defined in its XAML markup.
 */
using System.Windows.Controls;

namespace Biometric.Application.UI.View.Attendances;

public partial class AttendanceItemView : UserControl
{
    public AttendanceItemView()
    {
        InitializeComponent();
    }
}
