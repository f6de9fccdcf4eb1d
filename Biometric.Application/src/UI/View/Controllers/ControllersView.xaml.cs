/*
 * Code-behind for the controllers list control; it only loads its markup.
 */
using System.Windows.Controls;

namespace Biometric.Application.UI.View.Controllers;

public partial class ControllersView : UserControl
{
    public ControllersView()
    {
        InitializeComponent();
    }
}
