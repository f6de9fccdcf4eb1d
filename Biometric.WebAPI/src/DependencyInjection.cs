/*
 * Registers KestrelServer as the singleton ITerminalServer, so every consumer shares one instance
 * and its running state.
 */
using Biometric.WebAPI.Terminal.Server;
using Microsoft.Extensions.DependencyInjection;

namespace Biometric.WebAPI;
public static class DependencyInjection
{
    public static IServiceCollection AddApplicationServer(this IServiceCollection services)
    {
        services.AddSingleton<ITerminalServer, KestrelServer>();
        return services;
    }
}
