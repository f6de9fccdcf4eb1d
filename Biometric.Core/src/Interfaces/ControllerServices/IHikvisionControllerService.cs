/*
 * Contract for running Hikvision controllers: each Controller model is started, synchronized with
 * the local database and stopped through separate calls. Incoming device events arrive as the raw
 * request body text, and ProcessEvent completes without returning a value.
 */
using Biometric.Core.Models;

namespace Biometric.Core.Interfaces.ControllerServices;

public interface IHikvisionControllerService
{
    /// <summary>
    /// Запустить сервис контроллера биометрии
    /// </summary>
    /// <param name="controller">Модель контроллера</param>
    Task StartController(Controller controller);

    /// <summary>
    /// Остановить сервис контроллера биометрии
    /// </summary>
    /// <param name="controller">Модель контроллера</param>
    Task StopController(Controller controller);

    /// <summary>
    /// Синхронизировать данные контроллера с локальной бд
    /// </summary>
    /// <param name="controller">Модель контроллера</param>
    Task SyncController(Controller controller);

    /// <summary>
    /// Обработать событие от контроллера
    /// </summary>
    /// <param name="requestBody">Тело запроса</param>
    /// <returns>Модель события контроллера</returns>
    Task ProcessEvent(string requestBody);
}
