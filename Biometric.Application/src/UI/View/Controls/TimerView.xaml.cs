/*
 * WPF user control whose constructor calls InitializeComponent to load the XAML-defined visual
 * tree.
 */
using System.Windows.Controls;

namespace Biometric.Application.UI.View.Controls;

public partial class TimerView : UserControl
{
    public TimerView()
    {
        InitializeComponent();
    }
}
