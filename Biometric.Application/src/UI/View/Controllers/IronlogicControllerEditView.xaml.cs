/*
 * Code-behind for another controller edit control; it only loads its XAML markup.
 */
using System.Windows.Controls;

namespace Biometric.Application.UI.View.Controllers;

public partial class IronlogicControllerEditView : UserControl
{
    public IronlogicControllerEditView()
    {
        InitializeComponent();
    }
}
