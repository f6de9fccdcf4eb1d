/*
 * Gives each test its own SQLite database file in the temp folder, built from ApplicationContext
 * through the real repository registrations.
 */
using Biometric.Infrastructure.Sqlite;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Biometric.Tests.Sqlite;

/// <summary>
/// A fresh database file whose schema comes from 008's context, with 008's repositories over it.
/// </summary>
public sealed class SqliteStore : IDisposable
{
    public string Path { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), $"biometric-{Guid.NewGuid():N}.db");
    public ServiceProvider Services { get; }

    public SqliteStore()
    {
        var configuration = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["ConnectionString"] = Path }).Build();
        Services = new ServiceCollection()
            .AddSingleton<IConfiguration>(configuration)
            .AddDbContextFactory<ApplicationContext>()
            .AddRepositories()
            .BuildServiceProvider();
    }

    public T Get<T>() where T : notnull => Services.GetRequiredService<T>();

    public void Dispose()
    {
        Services.Dispose();
        // Pooled connections keep the database file open. Clearing them before deleting lets
        // File.Delete remove the file.
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        File.Delete(Path);
    }
}
