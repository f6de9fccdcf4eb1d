/*
 * WPF user control code-behind; the constructor loads its XAML-declared layout through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace Biometric.Application.UI.View.Attendances;

public partial class AttendanceItemEditView : UserControl
{
    public AttendanceItemEditView()
    {
        InitializeComponent();
    }
}
