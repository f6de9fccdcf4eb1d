using System.Windows.Controls;

namespace Biometric.Application.UI.View;

/// <summary>
/// Çalışan liste satırı görünümü.
/// </summary>
public partial class EmployeeItemView : UserControl
{
    public EmployeeItemView()
    {
        // This loads the markup, so code must not touch the row's named elements before it.
        InitializeComponent();
    }
}
