using Biometric.UI.Common.ViewModel;
using Microsoft.Extensions.DependencyInjection;

namespace Biometric.Application
{
    /// <summary>
    /// The app's services for the screen models that are built from an entity alone; the main window
    /// sets it when the composition root creates the window's view model.
    /// </summary>
    public static class ServiceProvider
    {
        public static IServiceProvider Current { get; set; } = null!;

        public static T GetService<T>() where T : notnull => Current.GetRequiredService<T>();
    }

    /// <summary>
    /// Change notice for the older screen models; the same as the view models' base.
    /// </summary>
    public abstract class PropertyChangedNotificator : ViewModelBase
    {
    }
}
