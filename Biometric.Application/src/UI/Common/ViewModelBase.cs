using System.ComponentModel;

namespace Biometric.UI.Common.ViewModel
{
    /// <summary>
    /// Base of the screens' view models: change notice for bindings, and the size the window takes
    /// while the screen is shown.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        private double _height;
        private double _width;

        public event PropertyChangedEventHandler? PropertyChanged;

        public double Height
        {
            get => _height;
            set
            {
                _height = value;
                OnPropertyChanged(nameof(Height));
            }
        }

        public double Width
        {
            get => _width;
            set
            {
                _width = value;
                OnPropertyChanged(nameof(Width));
            }
        }

        public void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// A view model that holds subscriptions or resources; the main window disposes it when it
    /// leaves the screen.
    /// </summary>
    public abstract class DisposableViewModelBase : ViewModelBase, IDisposable
    {
        public abstract void Dispose();
    }
}
