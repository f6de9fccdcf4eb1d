/*
 * Code-behind of a loading window that shows a localized text and an animation played in an
 * endless loop.
 */
using System.Windows;

namespace Biometric.Back.Employees
{
    /// <summary>
    /// Логика взаимодействия для LoadBar.xaml
    /// </summary>
    public partial class LoadBar : Window
    {
        public bool IsOncePlay = false;
        public LoadBar()
        {
            InitializeComponent();
            LoadText.Content = Properties.Resources.LoadTxt;
            // The animation is resolved against the process's current directory, so it only loads
            // when the plugin runs from the expected working folder.
            mediaElement.Source = new System.Uri(System.Environment.CurrentDirectory + "\\Plugins\\Employees\\Loading.gif", System.UriKind.Absolute);
        }

        private void mediaElement_MediaEnded(object sender, RoutedEventArgs e)
        {
            // Rewinding to one millisecond and playing again on MediaEnded is what makes the
            // animation repeat.
            mediaElement.Position = System.TimeSpan.FromMilliseconds(1);
            mediaElement.Play();
        }
    }
}
