/*
 * Code-behind for a WPF user control whose constructor loads its XAML layout, plus a handler for
 * list selection changes.
 */
using System.Windows.Controls;

namespace Biometric.Application.UI.View.Information;

public partial class InformationView : UserControl
{
    public InformationView()
    {
        InitializeComponent();
    }

    private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
    }
}
