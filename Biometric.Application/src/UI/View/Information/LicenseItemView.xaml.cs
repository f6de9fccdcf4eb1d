/*
 * WPF user control whose constructor creates the elements described in its XAML markup.
 */
using System.Windows.Controls;

namespace Biometric.Application.UI.View.Information;

public partial class LicenseItemView : UserControl
{
    public LicenseItemView()
    {
        InitializeComponent();
    }
}
