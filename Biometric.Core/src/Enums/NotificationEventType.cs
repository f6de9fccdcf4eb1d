/*
 * Kinds of notification the app can raise: attendance outcomes, employee authorization,
 * fingerprint recognition, controller start, connection, licensing and synchronization, server
 * synchronization, and application updates. A value is stored on Notification.EventType, passed to
 * every INotificationService.SendNotification overload, and can be carried by BiometricException.
 * Members have no explicit numbers, so each value is its position counting from 0. Adding a member
 * anywhere but the end renumbers every member after it, which changes the values if the type is
 * stored or sent as an integer.
 */
namespace Biometric.Core.Enums;

/// <summary>
/// AttendanceOpened is 0, so default(NotificationEventType) equals AttendanceOpened, and a
/// BiometricException built with only a message reports AttendanceOpened. The 32 members run from 0
/// to 31: NotEnoughControllerLicense is 8, while NotEnoughControllerLicenseAnymore, appended last,
/// is 31.
/// </summary>
public enum NotificationEventType
{
    /// <summary>
    /// Посещение начат
    /// </summary>
    AttendanceOpened,

    /// <summary>
    /// Посещение завершено
    /// </summary>
    AttendanceClosed,

    /// <summary>
    /// У сотрудника уже есть открытое посещение
    /// </summary>
    EventProcessingErrorAlreadyOpened,

    /// <summary>
    /// У сотрудника не найдено открытое посещение
    /// </summary>
    EventProcessingErrorNotFoundAttendance,

    /// <summary>
    /// Допуск получен
    /// </summary>
    EmployeeAuthorized,

    /// <summary>
    /// Допуск не получен
    /// </summary>
    EmployeeNotAuthorized,

    /// <summary>
    /// Отпечаток не распознан
    /// </summary>
    FingerprintNotRecognized,

    /// <summary>
    /// Активный контроллер не найден
    /// </summary>
    NoActiveControllerFound,

    /// <summary>
    /// Недостаточно контроллерных лицензий
    /// </summary>
    NotEnoughControllerLicense,

    /// <summary>
    /// Не удается запустить контроллер
    /// </summary>
    FailedToStartController,

    /// <summary>
    /// Не удается подключиться к серверу. Проверьте соединение с интернетом
    /// </summary>
    NoInternetConnection,

    /// <summary>
    /// Ошибка авторизации при обращении к server
    /// </summary>
    AuthorizationError,

    /// <summary>
    /// Error while synchronizing with server
    /// </summary>
    UnknownSynchronizationError,

    /// <summary>
    /// Synchronization with server has been completed successsfully
    /// </summary>
    SynchronizationCompleted,

    /// <summary>
    /// Unknown event processing error
    /// </summary>
    UnknownEventProcessingError,

    /// <summary>
    /// Пустая карта
    /// </summary>
    EventProcessingErrorEmptyCard,

    /// <summary>
    /// Контроллер запущен успешно
    /// </summary>
    ControllerSuccessfullyStarted,

    /// <summary>
    /// Синхронизация с контроллерами прошла успешно
    /// </summary>
    ControllersSynchronizationCompletedSuccsessfully,

    /// <summary>
    /// Во время выполнения синхронизации с контроллерами произошли ошибки
    /// </summary>
    ControllersSynchronizationCompletedWithErrors,

    /// <summary>
    /// Во время выполнения синхронизации с контроллером произошли ошибки
    /// </summary>
    ControllerSynchronizationCompletedWithErrors,

    /// <summary>
    /// Контролер успешно синхронизирован
    /// </summary>
    ControllerSynchronizationCompletedSuccsessfully,

    /// <summary>
    /// Отсутствует связь с контроллером
    /// </summary>
    ControllerConnectionError,

    /// <summary>
    /// Не удалось удалить контроллер
    /// </summary>
    ControllerRemovalError,

    /// <summary>
    /// Не удалось удалить контроллер: отсутствует связь с контроллером
    /// </summary>
    ControllerRemovalErrorNoNetwork,

    /// <summary>
    /// Синхронизация с контроллером уже запущена
    /// </summary>
    ControllerSynchronizationAlreadyStarted,

    /// <summary>
    /// Активные контроллеры не найдены
    /// </summary>
    ControllersNotFound,

    /// <summary>
    /// Доступные контроллеры не найдены (все контроллеры отключены)
    /// </summary>
    EnabledControllersNotFound,

    /// <summary>
    /// Доступно обновление приложения
    /// </summary>
    ApplicationUpdateAvaible,

    /// <summary>
    /// Началась загрузка обновлений
    /// </summary>
    ApplicationUpdateDownloadStarted,

    /// <summary>
    /// Началась установка обновлений
    /// </summary>
    ApplicationUpdateInstallationStarted,

    /// <summary>
    /// Установка обновлений завершена
    /// </summary>
    ApplicationUpdateInstallationCompleted,

    /// <summary>
    /// Недостаточно контроллерных лицензий для запуска контроллера.
    /// </summary>
    NotEnoughControllerLicenseAnymore,
}
