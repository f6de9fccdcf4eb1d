namespace Biometric.Core.Enums;

/// <summary>
/// Статус действия с контроллером
/// </summary>
public enum ControllerEditActionStatusCode
{
    /// <summary>
    /// Успешно выполнено
    /// </summary>
    Succsess,

    /// <summary>
    /// Ошибка в названии
    /// </summary>
    WrongTitle,

    /// <summary>
    /// Ошибка в логине
    /// </summary>
    WrongLogin,

    /// <summary>
    /// Ошибка в пароле
    /// </summary>
    WrongPassword,

    /// <summary>
    /// Ошибка в адресе
    /// </summary>
    WrongAddress,

    /// <summary>
    /// Ошибка в порте API
    /// </summary>
    WrongApiPort,

    /// <summary>
    /// Ошибка в порте WEB интерфейса
    /// </summary>
    WrongWebPort,

    /// <summary>
    /// Ошибка подключения к контроллеру
    /// </summary>
    ControllerConnectionError,

    /// <summary>
    /// Контроллер с таким адресом уже существует
    /// </summary>
    ControllerAlredyExist,

    /// <summary>
    /// Контроллер с таким SerialNo уже запущен
    /// </summary>
    SomeControllerAlredyStarted,

    /// <summary>
    /// Ошибка подключения к серверу
    /// </summary>
    ServerConnectionError,

    /// <summary>
    /// Ошибка сервера
    /// </summary>
    ServerError,

    /// <summary>
    /// Неизвестная ошибка
    /// </summary>
    UnknownError,

    /// <summary>
    /// Ошибка при получении SerialNO
    /// </summary>
    SerialNumberError,

    /// <summary>
    /// Контроллер вернул ошибку авторизации
    /// </summary>
    InvalidLoginOrPassword,

    /// <summary>
    /// Контроллер заблокировал IP адрес из-за превышения количества попыток подключения
    /// </summary>
    ExceededLoginAttempts,

    /// <summary>
    /// Ошибка с драйвером контроллера
    /// </summary>
    DriverError,

    /// <summary>
    /// Не задано ни одной кнопки
    /// </summary>
    NoButtonsGiven,

    /// <summary>
    /// Порог распознавания вне 50..100
    /// </summary>
    IncorrectThreshold,

    /// <summary>
    /// Ошибка в порте сервера
    /// </summary>
    IncorrectServerPort,
}
