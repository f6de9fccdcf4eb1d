/*
 * Wires the desktop application's services into a Microsoft.Extensions.DependencyInjection
 * container through one extension call, AddApplication, which the host runs before building its
 * provider. It sets up MediatR and this assembly's handlers, then storage, repositories and the
 * server client, then the UI, attendance, controller and background services. Several concrete
 * singletons are registered once and exposed under their interfaces through factory lambdas, so
 * the class and each interface resolve to the same object. Background workers share the
 * IBackgroundService key and are resolved as a collection, and ApplicationStartup is added as a
 * hosted service.
 */
using Biometric.ApiClient;
using Biometric.Application.Core.Mapping;
using Biometric.Application.Core.Services;
using Biometric.Application.Core.Services.Login;
using Biometric.Application.Core.Settings;
using Biometric.Application.Interfaces;
using Biometric.Application.Services;
using Biometric.Application.Services.Background;
using Biometric.Application.Services.ControllerServices;
using Biometric.Application.Services.Startup;
using Biometric.Application.UI.Model;
using Biometric.Application.UI.Notificators;
using Biometric.Application.UI.Resources;
using Biometric.Application.UI.ViewModel;
using Biometric.UI.Interfaces;
using Biometric.Application.Core.Services.Updater;
using Biometric.Core.Interfaces;
using Biometric.Core.Interfaces.Background;
using Biometric.Core.Interfaces.ControllerServices;
using Biometric.Core.Interfaces.EventProcessors;
using Biometric.Application.UI.Notificators;
using Biometric.Application.UI.Resources;
using Biometric.UI.Interfaces;
using Biometric.Core.Interfaces.TimeControl;
using Biometric.Core.Policies;
using Biometric.Core.Services;
using Biometric.Infrastructure.Sqlite;
using Biometric.WebAPI;
using Biometric.WebAPI.Requests.ProcessMobileRequest;
using MediatR;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;

namespace Biometric.Application
{
    public static class DependencyInjection
    {
        /// <summary>
        /// Registers the desktop app's services over the local store, the Biometric server client and
        /// the terminal server. The host supplies the configuration (ConnectionString, ServerAddress).
        /// </summary>
        public static IServiceCollection AddApplication(this IServiceCollection services)
        {
            // MediatR's own scan covers the assembly holding ProcessMobileRequestCommand, and
            // AddHandlers then registers handlers found in this assembly.
            services.AddMediatR(c => c.RegisterServicesFromAssemblyContaining<ProcessMobileRequestCommand>());
            AddHandlers(services);
            services.AddDbContextFactory<ApplicationContext>();
            services.AddRepositories();
            services.AddApplicationServer();
            services.AddSingleton<IClient, Client>();

            services.AddSingleton<SettingsProvider>();
            // Resolving through the concrete registration makes SettingsProvider and
            // ISettingsProvider one shared instance; mapping the interface to its own type would
            // create a second singleton with separate state.
            services.AddSingleton<ISettingsProvider>(p => p.GetRequiredService<SettingsProvider>());
            services.AddTransient<INotificationService, NotificationService>();
            services.AddTransient<ITerminalGroupSettingsProvider, TerminalGroupSettingsProvider>();
            services.AddSingleton<Mapper>();
            services.AddTransient<LoginService>();
            services.AddTransient<DataUpdaterService>();
            services.AddSingleton<MainWindowModel>();
            services.AddSingleton<MainWindowViewModel>();
            // The main view model is also the application state manager, so state changes made
            // through the interface reach the same object the window binds to.
            services.AddSingleton<IApplicationStateManager>(p => p.GetRequiredService<MainWindowViewModel>());
            services.AddSingleton<IApplicationUpdater, ApplicationUpdater>();
            services.AddSingleton<Notificator>();
            // The same Notificator singleton backs this interface and the fingerprint-template
            // notificator below, so both kinds of notification flow through one object.
            services.AddSingleton<IControllerChangedNotificator>(p => p.GetRequiredService<Notificator>());
            services.AddSingleton<IFingerprintTemplateRecivedNotificator>(p => p.GetRequiredService<Notificator>());
            services.AddTransient<FingerprintRegistrationService>();

            // Three policies share one interface: resolving IEnumerable<IAttendanceClosePolicy>
            // yields all three in this order, while resolving a single IAttendanceClosePolicy
            // yields only the last, WorkHoursCutPolicy.
            services.AddTransient<IAttendanceClosePolicy, RoleLimitPolicy>();
            services.AddTransient<IAttendanceClosePolicy, WorkHoursClosePolicy>();
            services.AddTransient<IAttendanceClosePolicy, WorkHoursCutPolicy>();
            services.AddTransient<IAttendanceCloseDecisionService, AttendanceCloseDecisionService>();
            services.AddTransient<AttendanceOperationService>();
            // Both registrations are transient, so each resolution through the interface still
            // produces a fresh AttendanceOperationService.
            services.AddTransient<IAttendanceOperationService>(p => p.GetRequiredService<AttendanceOperationService>());
            services.AddTransient<IAttendanceDurationLimitProcessor, AttendanceDurationLimitProcessor>();
            services.AddTransient<IAttendanceUpdateService, AttendanceUpdateService>();

            services.AddSingleton<EnsureTerminalRegistred>();
            // EnsureTerminalRegistred can be injected by its class and also appears among the
            // IStartupService entries, as one instance.
            services.AddSingleton<IStartupService>(p => p.GetRequiredService<EnsureTerminalRegistred>());
            // Each worker added under IBackgroundService is another entry in the resolved
            // collection; adding a worker needs only one more line of this form.
            services.AddSingleton<IBackgroundService, AttendanceDurationLimitService>();

            services.AddSingleton<ILocalizationProvider, LocalizationProvider>();
            services.AddSingleton<IInternalAuthService, InternalAuthService>();
            services.AddSingleton<IEventSignal, EventSignal>();
            services.AddTransient<IControllerEventHandler, ControllerEventHandler>();
            services.AddSingleton<FingerprintTemplateHandler>();
            services.AddSingleton<IFingerprintTemplateHandler>(p => p.GetRequiredService<FingerprintTemplateHandler>());
            services.AddSingleton<IHikvisionControllerClientFactory, HikvisionControllerClientFactory>();
            services.AddSingleton<IZKControllerService, ZKControllerService>();
            services.AddSingleton<IHikvisionControllerService, HikvisionControllerService>();
            services.AddSingleton<IIronLogicControllerService, IronLogicControllerService>();
            services.AddSingleton<ControllerService>();
            services.AddSingleton<IControllerService>(p => p.GetRequiredService<ControllerService>());
            services.AddTransient<ITerminalGroupSettingsSender, TerminalGroupSettingsSender>();
            services.AddSingleton<IBackgroundService, ControllerEventQueueProcessingWorker>();
            services.AddSingleton<IBackgroundService, ControllerRestartService>();
            services.AddSingleton<IBackgroundService, ControllerSynchronizationService>();
            services.AddSingleton<IBackgroundService, DataSynchronizationService>();
            services.AddHostedService<ApplicationStartup>();
            return services;
        }

        /// <summary>
        /// Registers this assembly's MediatR handlers. The types are read one by one, so that where WPF
        /// is absent (the tests on Linux) the window types are passed over and the handlers still come in.
        /// </summary>
        private static void AddHandlers(IServiceCollection services)
        {
            Type?[] types;
            try
            {
                // GetTypes throws ReflectionTypeLoadException when any type in the assembly fails
                // to load.
                types = typeof(DependencyInjection).Assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                // The exception's Types array keeps the types that loaded and holds null for the
                // ones that failed, which is why the array is nullable and is filtered with OfType
                // below.
                types = e.Types;
            }
            // Open generic definitions, matched against each implemented interface's
            // GetGenericTypeDefinition.
            Type[] handlers = [typeof(IRequestHandler<>), typeof(IRequestHandler<,>), typeof(INotificationHandler<>)];
            // Abstract classes and open generic definitions cannot be constructed, so they are
            // skipped; a class implementing, say, IRequestHandler<A,B> and INotificationHandler<C>
            // gets two transient registrations, one per interface.
            foreach (var type in types.OfType<Type>().Where(t => t is { IsAbstract: false, IsGenericTypeDefinition: false }))
                foreach (var handler in type.GetInterfaces().Where(i => i.IsGenericType && handlers.Contains(i.GetGenericTypeDefinition())))
                    services.AddTransient(handler, type);
        }
    }
}
