/*
 * Code-behind for the ZKController creation screen; its layout and controls are built from XAML.
 */
using System.Windows.Controls;

namespace Biometric.Application.UI.View;

/// <summary>
/// ZKController oluşturma ekranı.
/// </summary>
public partial class ZKControllerCreationView : UserControl
{
    public ZKControllerCreationView()
    {
        InitializeComponent();
    }
}
