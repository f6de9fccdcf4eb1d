/*
 * Window code-behind that only loads its XAML; App assigns its DataContext.
 */
namespace Biometric.Application
{
    public partial class MainWindow : System.Windows.Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
