using System.Windows;
using System.Windows.Controls;
using Biometric.Application.UI.ViewModel;

namespace Biometric.Application.UI.View.Login;

public partial class LoginView : UserControl
{
    public LoginView()
    {
        // Loads the sign-in markup; controls referenced from code exist only afterwards.
        InitializeComponent();
    }

    // A PasswordBox offers its password to no binding: it is handed to the view model here.
    private void OnPasswordChanged(object sender, RoutedEventArgs e) => ((LoginViewModel)DataContext).Password = ((PasswordBox)sender).Password;
}
