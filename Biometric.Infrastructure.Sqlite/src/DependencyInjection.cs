/*
 * Registers every SQLite repository implementation against its Core interface as a transient
 * service, and returns the same collection so calls can be chained. With a transient lifetime each
 * resolution gets a new repository, so a repository that creates a context in its constructor gets
 * one context per instance. The IDbContextFactory<ApplicationContext> that the repositories need
 * is not registered here and has to be added to the same container.
 */
using Biometric.Core.Interfaces.Repositories;
using Biometric.Infrastructure.Sqlite.Repositories;
using Microsoft.Extensions.DependencyInjection;

namespace Biometric.Infrastructure.Sqlite
{
    public static class DependencyInjection
    {
        /// <summary>
        /// Call this once during startup: a repeated call adds duplicate registrations, and when a
        /// single service is resolved the last registration wins.
        /// </summary>
        public static IServiceCollection AddRepositories(this IServiceCollection services)
        {
            services.AddTransient<IAttendanceRepository, AttendanceRepository>();
            services.AddTransient<IEmployeeRepository, EmployeeRepository>();
            services.AddTransient<IRoleRepository, RoleRepository>();
            services.AddTransient<IAccessRightRepository, AccessRightRepository>();
            services.AddTransient<IControllerRepository, ControllerRepository>();
            services.AddTransient<ILicenseRepository, LicenseRepository>();
            services.AddTransient<ISettingRepository, SettingRepository>();
            services.AddTransient<INotificationRepository, NotificationRepository>();
            services.AddTransient<IControllerGroupRepository, ControllerGroupRepository>();
            services.AddTransient<IFingerprintRepository, FingerprintRepository>();
            services.AddTransient<IUnconfirmedFaceRepository, UnconfirmedFaceRepository>();
            services.AddTransient<IOrganizationRepository, OrganizationRepository>();
            services.AddTransient<IEventRepository, EventRepository>();
            services.AddTransient<IControllerEventRepository, ControllerEventRepository>();
            services.AddTransient<ITerminalGroupSettingsRepository, TerminalGroupSettingsRepository>();
            return services;
        }
    }
}
