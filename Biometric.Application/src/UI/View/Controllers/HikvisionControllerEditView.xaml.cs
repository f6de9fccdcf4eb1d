/*
 * Code-behind for a controller edit control; it only loads its XAML markup.
 */
using System.Windows.Controls;

namespace Biometric.Application.UI.View.Controllers;

public partial class HikvisionControllerEditView : UserControl
{
    public HikvisionControllerEditView()
    {
        InitializeComponent();
    }
}
