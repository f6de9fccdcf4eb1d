using System.Text.Json;
using Biometric.Application;
using Biometric.Core.Enums;
using Biometric.Core.Interfaces.Repositories;
using Biometric.Core.Models;
using Biometric.Stubs;
using Biometric.Tests.WebApi;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Biometric.Tests.Application;

/// <summary>
/// The desktop app's host, built from its composition root as App.xaml.cs builds it, on a fresh
/// database file and against the server stand-in started with the given data.
/// </summary>
public sealed class DesktopApp : IAsyncDisposable
{
    private readonly string _directory = Directory.CreateTempSubdirectory("biometric-app").FullName;
    private readonly int _serverPort = TerminalServerTests.FreePort();
    private readonly string _dataFile;
    private WebApplication? _server;
    private readonly ScreenContext _screens = new();

    public IHost Host { get; }
    public int ListenerPort { get; } = TerminalServerTests.FreePort();
    public int UpdatePort { get; } = TerminalServerTests.FreePort();

    public DesktopApp(Dictionary<string, object[]>? serverData = null)
    {
        _dataFile = Path.Combine(_directory, "server.json");
        File.WriteAllText(_dataFile, JsonSerializer.Serialize(serverData ?? []));
        StartServer();

        var builder = Microsoft.Extensions.Hosting.Host.CreateApplicationBuilder(new HostApplicationBuilderSettings { ContentRootPath = _directory });
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.Configuration.AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["ConnectionString"] = Path.Combine(_directory, "app.db"),
            ["ServerAddress"] = $"http://127.0.0.1:{_serverPort}/",
            ["UpdateRepository"] = $"http://127.0.0.1:{UpdatePort}/",
        });
        builder.Services.AddApplication();
        Host = builder.Build();

        // A new user's start: no database file yet. The listener port is set before the start, so
        // the terminal server takes a free port.
        Seed(SettingName.ControllerListenerPort, ListenerPort.ToString());
        // From here on the test and the screens it opens run in the window's stead.
        SynchronizationContext.SetSynchronizationContext(_screens);
    }

    /// <summary>Stores the settings of a terminal that is logged in (the server's admin), whose devices
    /// send to this machine.</summary>
    public void SeedLogin()
    {
        Seed(SettingName.Login, "admin");
        Seed(SettingName.Password, "secret");
        Seed(SettingName.IsSuccessfulInitialLogin, "True");
        Seed(SettingName.ControllerListenerIp, "127.0.0.1");
    }

    /// <summary>Takes the server stand-in down, as when the server cannot be reached. A new run of it
    /// (StartServer, on the same port and data) knows no token of the last, so take it down before the app's
    /// client first logs in.</summary>
    public async Task StopServer()
    {
        await _server!.StopAsync();
        await _server.DisposeAsync();
        _server = null;
    }

    public void StartServer() => _server = BiometricServer.Start(_serverPort, _dataFile, "admin:secret");

    public T Get<T>() where T : notnull => Host.Services.GetRequiredService<T>();

    /// <summary>Stores a setting as an earlier run of the app left it.</summary>
    public void Seed(SettingName name, string value) => Get<ISettingRepository>().Save(new Setting { Name = name.ToString(), Value = value });

    public Employee SeedEmployee(int externalId, Role role)
    {
        Get<IRoleRepository>().Save(role);
        var employees = Get<IEmployeeRepository>();
        employees.Save(new Employee { ExternalId = externalId, Card = "C" + externalId, Name = "Ann", BaseRole = role.Id, Roles = [role] });
        return employees.GetEmployeeByExternalId(externalId);
    }

    public static async Task WaitFor(Func<bool> condition)
    {
        for (var i = 0; i < 300 && !condition(); i++)
            await Task.Delay(100);
        Assert.True(condition());
    }

    public async ValueTask DisposeAsync()
    {
        // A screen's load or save still running would meet a disposed app, and its exception would end the test run.
        await WaitFor(() => _screens.Idle);
        await Host.StopAsync();
        Host.Dispose();
        if (_server is not null)
            await _server.DisposeAsync();
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        Directory.Delete(_directory, true);
    }

    /// <summary>Stands for the window's dispatcher, on which WPF runs the screens' async void loads and
    /// saves: it counts those that have started under it and not ended, and runs what is posted to it on
    /// the thread pool.</summary>
    private sealed class ScreenContext : SynchronizationContext
    {
        private int _running;

        public bool Idle => Volatile.Read(ref _running) == 0;

        public override void OperationStarted() => Interlocked.Increment(ref _running);

        public override void OperationCompleted() => Interlocked.Decrement(ref _running);

        public override void Post(SendOrPostCallback callback, object? state) => ThreadPool.QueueUserWorkItem(_ =>
        {
            SetSynchronizationContext(this);
            callback(state);
        });
    }
}
