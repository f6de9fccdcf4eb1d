using System.Windows.Controls;

namespace Biometric.Application.UI.View.Login;

public partial class LoginView : UserControl
{
    public LoginView()
    {
        // Loads the sign-in markup; controls referenced from code exist only afterwards.
        InitializeComponent();
    }
}
