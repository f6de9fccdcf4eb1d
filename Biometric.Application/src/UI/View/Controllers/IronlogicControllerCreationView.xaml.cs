/*
 * Code-behind for another controller creation control; it only loads its XAML markup.
 */
using System.Windows.Controls;

namespace Biometric.Application.UI.View.Controllers;

public partial class IronlogicControllerCreationView : UserControl
{
    public IronlogicControllerCreationView()
    {
        InitializeComponent();
    }
}
