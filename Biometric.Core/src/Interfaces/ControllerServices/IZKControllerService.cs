/*
 * Contract for ZK fingerprint controllers. Besides start, stop and synchronization with the local
 * database, it offers a registration mode for enrolling a new fingerprint from the keypad.
 * TryEnableRegistrationMode reports through its bool whether the mode was switched on,
 * IsRegistrationModeEnabled shows the current state, and DisableRegistrationMode turns it off.
 * Adding and removing a template are synchronous calls that take a Fingerprint.
 */
using Biometric.Core.Models;

namespace Biometric.Core.Interfaces.ControllerServices;

/// <summary>
/// IsControllerActive takes no controller, so it reports one state for the whole service rather
/// than one per Controller.
/// </summary>
public interface IZKControllerService
{
    /// <summary>
    /// Запущен ли контроллер или нет
    /// </summary>
    bool IsControllerActive { get; }

    /// <summary>
    /// Включен ли режим регистрации нового отпечатка.
    /// </summary>
    public bool IsRegistrationModeEnabled { get; }

    /// <summary>
    /// Запустить сервис контроллера
    /// </summary>
    Task StartController(Controller controller);

    /// <summary>
    /// Остановить сервис контроллера 
    /// </summary>
    Task StopController(Controller controller);

    /// <summary>
    /// Синхронизировать данные контроллера с локальной бд
    /// </summary>
    Task SyncController(Controller controller);

    /// <summary>
    /// Включить режим добавления шаблона отпечатка для нового пользователя с клавиатуры.
    /// </summary>
    Task<bool> TryEnableRegistrationMode();

    /// <summary>
    /// Выключить режим добавления шаблона отпечатка для нового пользователя с клавиатуры.
    /// </summary>
    Task DisableRegistrationMode();

    /// <summary>
    /// Добавить отпечаток в контроллер
    /// </summary>
    /// <param name="fingerprint">данные отпечатка</param>
    void AddFingerprintTemplate(Fingerprint fingerprint);

    /// <summary>
    /// Удалить отпечаток из контроллера
    /// </summary>
    /// <param name="fingerprint">данные отпечатка</param>
    void RemoveFingerprintTemplate(Fingerprint fingerprint);
}
