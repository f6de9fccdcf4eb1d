/*
 * Code-behind for the controller item creation control; it only loads its markup.
 */
using System.Windows.Controls;

namespace Biometric.Application.UI.View.Controllers;

public partial class ControllerItemCreationView : UserControl
{
    public ControllerItemCreationView()
    {
        InitializeComponent();
    }
}
