/*
 * Entity Framework Core context over a SQLite database whose file path comes from the
 * "ConnectionString" configuration value. The constructor resolves that path and applies pending
 * migrations at once, so creating an instance touches the database. OnConfiguring then points the
 * SQLite provider at the resolved path, and OnModelCreating applies one configuration class per
 * entity. The IApplicationContext save methods forward to the DbContext ones.
 */
using Biometric.Application.Core.Entity.EntityTypeConfigurations;
using Biometric.Application.Core.Entity.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;

namespace Biometric.Application.Core.Entity;

public class ApplicationContext : DbContext, IApplicationContext
{
    private readonly string _connectionString;

    public DbSet<Setting> Settings { get; set; }
    public DbSet<Employee> Employees { get; set; }
    public DbSet<Fingerprint> Fingerprints { get; set; }
    public DbSet<Face> Faces { get; set; }
    public DbSet<Role> Roles { get; set; }
    public DbSet<Models.Controller> Controllers { get; set; }
    public DbSet<Attendance> Attendances { get; set; }
    public DbSet<License> Licenses { get; set; }
    public DbSet<Notification> Notifications { get; set; }
    public DbSet<AccessRight> AccessRights { get; set; }

    public ApplicationContext(ILogger<ApplicationContext> logger, DbContextOptions<ApplicationContext> options, IConfiguration configuration)
        : base(options)
    {
        // A missing key throws ArgumentException here, before any database work is attempted.
        var connectionString = configuration.GetSection("ConnectionString").Value ?? throw new ArgumentException("ConnectionString not specified in appsettings.json");
        // The token is replaced only when present. For example, "%appdata%\app\db.sqlite" becomes
        // the roaming application-data folder followed by "/app/db.sqlite". Every backslash in the
        // whole string becomes a forward slash, not just those in the expanded part.
        if (connectionString.Contains("%appdata%"))
        {
            connectionString = connectionString.Replace("%appdata%", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData))
                .Replace(@"\", @"/");
        }

        // The field must be set before Migrate runs. Migrate initializes the context, which calls
        // OnConfiguring and reads this field; with the order swapped, the data source would be
        // built from null.
        _connectionString = connectionString;
        Database.Migrate();
    }

    protected override void OnModelCreating(ModelBuilder builder)
    {
        builder.ApplyConfiguration(new SettingConfiguration());
        builder.ApplyConfiguration(new EmployeeConfiguration());
        builder.ApplyConfiguration(new FingerprintConfiguration());
        builder.ApplyConfiguration(new FaceConfiguration());
        builder.ApplyConfiguration(new RoleConfiguration());
        builder.ApplyConfiguration(new ControllerConfiguration());
        builder.ApplyConfiguration(new AttendanceConfiguration());
        builder.ApplyConfiguration(new LicenseConfiguration());
        builder.ApplyConfiguration(new AccessRightConfiguration());
        builder.ApplyConfiguration(new NotificationConfiguration());

        base.OnModelCreating(builder);
    }

    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
    {
        // The configured value is used as a file path and wrapped in "Data Source=", so it must
        // not already be a full connection string.
        optionsBuilder.UseSqlite($"Data Source={_connectionString}");
        optionsBuilder.EnableSensitiveDataLogging(false);

        base.OnConfiguring(optionsBuilder);
    }

    /// <summary>
    /// This is an explicit interface implementation; the row count returned by
    /// DbContext.SaveChanges is discarded.
    /// </summary>
    void IApplicationContext.SaveChanges()
    {
        SaveChanges();
    }

    /// <summary>
    /// The Task&lt;int&gt; from the base method is returned as a plain Task, so interface callers
    /// cannot read the count.
    /// </summary>
    Task IApplicationContext.SaveChangesAsync()
    {
        return SaveChangesAsync();
    }
}
