/*
 * A modal yes/no prompt: it shows the given message with localized button captions, and each
 * button records its answer in DialogResult and closes the window.
 */
using System.Windows;
using System.Windows.Controls;

namespace Biometric.Back.TimeControl
{
    /// <summary>
    /// Логика взаимодействия для OpenCloseAttendanceYesNoDialog.xaml
    /// </summary>
    public partial class OpenCloseAttendanceYesNoDialog : Window
    {
        /// <summary>
        /// Stays false unless Yes was clicked, so closing the window any other way reads as No.
        /// </summary>
        public bool DialogResult { get; private set; } = false;

        public OpenCloseAttendanceYesNoDialog(string message)
        {
            InitializeComponent();
            Message.Content = message;
            btnNo.Content = Back.Properties.Resources.No;
            btnYes.Content = Back.Properties.Resources.Yes;
        }

        private void BtnYes_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            this.Close();
        }

        private void BtnNo_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            this.Close();
        }
    }
}
