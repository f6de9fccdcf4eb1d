/*
 * Creates a terminal client for a controller from the JSON connection properties stored in the
 * controller's Settings.
 */
using Biometric.Application.Interfaces;
using Biometric.Application.Models;
using Biometric.Core.Models;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;

namespace Biometric.Application.Services;

/// <summary>
/// Builds a terminal's client from the connection properties in its Settings.
/// </summary>
internal sealed class HikvisionControllerClientFactory : IHikvisionControllerClientFactory
{
    private readonly IServiceProvider _serviceProvider;

    public HikvisionControllerClientFactory(IServiceProvider serviceProvider) => _serviceProvider = serviceProvider;

    /// <summary>
    /// The deserialised properties fill the constructor parameter of that type, and the client's
    /// other parameters are resolved from the service provider.
    /// </summary>
    public HikvisionControllerClient Create(Controller controller) => ActivatorUtilities.CreateInstance<HikvisionControllerClient>(_serviceProvider,
        JsonConvert.DeserializeObject<HikvisionControllerConnectionProperties>(controller.Settings)!);
}
