/*
 * Code-behind for a controller edit control; it only loads its markup.
 */
using System.Windows.Controls;

namespace Biometric.Application.UI.View.Controllers;

public partial class ZKControllerEditView : UserControl
{
    public ZKControllerEditView()
    {
        InitializeComponent();
    }
}
