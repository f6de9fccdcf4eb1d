/*
 * Code-behind for a controller creation control; it only loads its XAML markup.
 */
using System.Windows.Controls;

namespace Biometric.Application.UI.View.Controllers;

public partial class HikvisionControllerCreationView : UserControl
{
    public HikvisionControllerCreationView()
    {
        InitializeComponent();
    }
}
