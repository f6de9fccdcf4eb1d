/*
 * WPF user control code-behind that builds its XAML-defined layout in the constructor.
 */
using System.Windows.Controls;

namespace Biometric.Application.UI.View.Employees;

public partial class EmployeeCardView : UserControl
{
    public EmployeeCardView()
    {
    	InitializeComponent();
    }
}
