/*
 * Makes sure a pincode controller entity exists at startup. It looks through the controllers the
 * entity provider returns for one whose model is Pincode, and if it finds one it logs and stops.
 * Otherwise it builds an enabled controller with empty settings and saves it with AddOrUpdate, so
 * later runs find that controller and add nothing.
 */
using Biometric.Application.Core.Entity;
using Biometric.Application.Core.Entity.Models;
using Biometric.Application.Core.Settings;

using Microsoft.Extensions.Logging;

namespace Biometric.Application.Core.Services.Initialization;

public sealed class PincodeControllerInitializer : IInitializer
{
    private readonly ILogger _logger;
    private readonly IEntityProvider _entityProvider;
    private readonly SettingsProvider _settingsProvider;

    public PincodeControllerInitializer(ILogger<PincodeControllerInitializer> logger,
        IEntityProvider entityProvider,
        SettingsProvider settingsProvider)
    {
        _logger = logger;
        _entityProvider = entityProvider;
        _settingsProvider = settingsProvider;
    }

    public async Task Initialize()
    {
        // Only the first Pincode controller is looked at; any others the provider holds are left
        // as they are.
        var pincodeController = this._entityProvider.GetControllers()
                                                .FirstOrDefault(c => c.ControllerModel == ControllerModelEnum.Pincode);
        if (pincodeController != default)
        {
            _logger.LogInformation("Pincode controller alredy exist");
            return;
        }

        pincodeController = new Controller()
        {
            ControllerModel = ControllerModelEnum.Pincode,
            IsEnabled = true,
            Title = "Pincode controller",
            Settings = string.Empty
        };

        this._entityProvider.AddOrUpdate(pincodeController);
        this._logger.LogInformation($"Pincode controller configured");
    }
}
