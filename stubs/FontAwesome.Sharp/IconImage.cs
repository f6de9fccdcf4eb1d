// Stand-in for the FontAwesome.Sharp icon package, which no registry here serves: the IconImage
// control and the IconChar names that the desktop app's XAML uses. It draws nothing.
using System.Windows;
using System.Windows.Controls;

namespace FontAwesome.Sharp
{
    public enum IconChar
    {
        None,
        ArrowLeft,
        Fingerprint,
        FaceSmile,
        FloppyDisk
    }

    public class IconImage : Image
    {
        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register(nameof(Icon), typeof(IconChar), typeof(IconImage));

        public IconChar Icon
        {
            get => (IconChar)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }
    }
}
