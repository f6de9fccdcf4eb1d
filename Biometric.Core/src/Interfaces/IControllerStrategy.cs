/*
 * Per-model controller behaviour behind one contract: start to receive events, stop to end them,
 * and synchronize the local database with the controller's own. IsLicenseRequired and
 * RequiredLicense tell the caller whether this strategy needs a license and which LicenseModuleId
 * that is.
 */
using Biometric.Core.Enums;
using Biometric.Core.Models;

namespace Biometric.Core.Interfaces;

public interface IControllerStrategy
{
    /// <summary>
    /// Запускает контроллер для получения с него событий
    /// </summary>
    Task StartAsync(Controller controller);

    /// <summary>
    /// Выключает контроллер и исключить происх-е событий с него
    /// </summary>
    Task StopAsync(Controller controller);

    /// <summary>
    /// Синхронизирует базу данных с базой данных контроллера
    /// </summary>
    Task SynchronizeAsync(Controller controller);

    /// <summary>
    /// Нужна ли для текущей стратегии контроллера лицензия?
    /// </summary>
    bool IsLicenseRequired { get; }

    /// <summary>
    /// Какая лицензия нужна для текущей стратегии контроллера?
    /// </summary>
    LicenseModuleId RequiredLicense { get; }
}
