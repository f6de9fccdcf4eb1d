/*
 * Starts the WPF application: builds a generic host whose services come from AddApplication,
 * resolves the main window's view model from it, starts the host and shows the window. On exit the
 * host is stopped and disposed.
 */
using Biometric.Application.UI.ViewModel;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Biometric.Application
{
    /// <summary>
    /// Builds the host from the composition root, starts it and shows the main window.
    /// </summary>
    public partial class App : System.Windows.Application
    {
        private IHost? _host;

        protected override async void OnStartup(System.Windows.StartupEventArgs e)
        {
            base.OnStartup(e);
            var builder = Host.CreateApplicationBuilder(new HostApplicationBuilderSettings { Args = e.Args, ContentRootPath = AppContext.BaseDirectory });
            builder.Services.AddApplication();
            _host = builder.Build();
            var window = new MainWindow { DataContext = _host.Services.GetRequiredService<MainWindowViewModel>() };
            await _host.StartAsync();
            MainWindow = window;
            window.Show();
        }

        protected override void OnExit(System.Windows.ExitEventArgs e)
        {
            // OnExit can't await, so the stop is waited on synchronously; the null checks cover an
            // exit before the host was built.
            _host?.StopAsync().GetAwaiter().GetResult();
            _host?.Dispose();
            base.OnExit(e);
        }
    }
}
