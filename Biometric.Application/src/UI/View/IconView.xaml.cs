/*
 * Code-behind for a user control whose content lives entirely in XAML markup.
 */
using System.Windows.Controls;

namespace Biometric.Application.UI.View;

public partial class IconView : UserControl
{
    public IconView()
    {
        InitializeComponent();
    }
}
