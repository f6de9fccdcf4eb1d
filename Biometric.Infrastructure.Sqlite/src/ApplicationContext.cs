/*
 * Maps the biometric domain models onto a local SQLite database through EF Core. The constructor
 * reads the database file path from configuration, expands a %appdata% token, stores the path and
 * then calls EnsureCreated. That first use of the context runs OnConfiguring, which turns the
 * stored path into a SQLite connection, and builds the model, which applies one configuration
 * class per entity. Because of this order, the path must be stored before EnsureCreated runs.
 */
using Biometric.Core.Models;
using Biometric.Infrastructure.Sqlite.EntityTypeConfigurations;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;

namespace Biometric.Infrastructure.Sqlite
{
    /// <summary>
    /// EF Core context for the local SQLite store; the connection path is resolved from
    /// configuration once, in the constructor, which also creates the schema when it is missing.
    /// </summary>
    public class ApplicationContext : DbContext
    {
        /// <summary>
        /// Holds the database file path after %appdata% expansion. OnConfiguring reads it, so it
        /// must be set before anything touches Database.
        /// </summary>
        private readonly string _connectionString;

        public DbSet<EventLog> Events { get; set; }
        public DbSet<Setting> Settings { get; set; }
        public DbSet<Employee> Employees { get; set; }
        public DbSet<Fingerprint> Fingerprints { get; set; }
        public DbSet<Face> Faces { get; set; }
        public DbSet<Role> Roles { get; set; }
        public DbSet<Controller> Controllers { get; set; }
        public DbSet<ControllerGroup> ControllerGroups { get; set; }
        public DbSet<Attendance> Attendances { get; set; }
        public DbSet<License> Licenses { get; set; }
        public DbSet<Notification> Notifications { get; set; }
        public DbSet<AccessRight> AccessRights { get; set; }
        public DbSet<TerminalGroup> TerminalGroups { get; set; }
        public DbSet<Terminal> Terminals { get; set; }
        public DbSet<UnconfirmedFace> UnconfirmedFaces { get; set; }
        public DbSet<Organization> Organizations { get; set; }
        public DbSet<ControllerEvent> ControllerEvents { get; set; }
        public DbSet<TerminalGroupSetting> TerminalGroupSettings { get; set; }

        public ApplicationContext(DbContextOptions<ApplicationContext> options, IConfiguration configuration) : base(options)
        {
            // A missing ConnectionString key makes construction fail with ArgumentException rather
            // than open a default database.
            var connectionString = configuration.GetSection("ConnectionString").Value ?? throw new ArgumentException("ConnectionString not specified in appsettings.json");
            // The token match is case-sensitive. After substitution every backslash becomes a
            // forward slash, so %appdata%\Biometric\db.sqlite becomes <roaming application data
            // folder>/Biometric/db.sqlite.
            if (connectionString.Contains("%appdata%")) connectionString = (connectionString as string).Replace("%appdata%", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)).Replace("\\", "/");
            _connectionString = connectionString;
            // The schema is created by the first context, so nothing reads the store before it exists.
            Database.EnsureCreated();
        }

        /// <summary>
        /// Each configuration class supplies the table mapping for one entity; entity types without
        /// one fall back to EF Core conventions.
        /// </summary>
        protected override void OnModelCreating(ModelBuilder builder)
        {
            builder.ApplyConfiguration(new EventLogConfiguration());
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
            builder.ApplyConfiguration(new TerminalGroupConfiguration());
            builder.ApplyConfiguration(new TerminalConfiguration());
            builder.ApplyConfiguration(new UnconfirmedFaceConfiguration());
            builder.ApplyConfiguration(new OrganizationConfiguration());
            builder.ApplyConfiguration(new ControllerEventsConfiguration());
            builder.ApplyConfiguration(new TerminalGroupSettingConfiguration());

            base.OnModelCreating(builder);
        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // The configured value is a file path, not a full connection string, because it is
            // prefixed with Data Source= here.
            optionsBuilder.UseSqlite("Data Source=" + _connectionString);

            // Includes parameter and key values in EF Core log output and exception messages.
            optionsBuilder.EnableSensitiveDataLogging(true);

            base.OnConfiguring(optionsBuilder);
        }
    }
}
