using System.Windows.Controls;

namespace Biometric.Application.UI.View;

/// <summary>
/// Çalışanlar listesi ekranı.
/// </summary>
public partial class EmployeesView : UserControl
{
    public EmployeesView()
    {
        // This loads the markup, so named elements are unavailable before this call.
        InitializeComponent();
    }
}
