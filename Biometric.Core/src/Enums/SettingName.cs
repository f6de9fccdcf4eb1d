/*
 * Names of persisted settings with explicit numbers 0 to 41, one per member and with no gaps.
 * Because the numbers are fixed, moving a member does not change its value, but a new member needs
 * the next free number, 42, to keep values unique. ISettingsProvider.InitSetting takes one of
 * these values, and its SettingUpdatedNotification delegate takes one as its argument. Members 0
 * to 33 share their text with the keys in AppSettings.
 */
namespace Biometric.Core.Enums;

/// <summary>
/// Наименование настроек
/// </summary>
public enum SettingName
{
    /// <summary>
    /// Имя пользователя (телефон или e-mail)
    /// </summary>
    Login = 0,

    /// <summary>
    /// Пароль
    /// </summary>
    Password = 1,

    /// <summary>
    /// Идентификатор организации 
    /// </summary>
    OrganizationId = 2,

    /// <summary>
    /// Был ли пройден процесс первичной синхронизации с MC
    /// </summary>
    IsSuccessfulInitialLogin = 3,

    /// <summary>
    /// Время последнего обновления данных с MC
    /// </summary>
    LastDbDataUpdateTime = 4,

    /// <summary>
    /// Порт слущатель контроллера
    /// </summary>
    ControllerListenerPort = 5,

    /// <summary>
    /// Ip слущатель контроллера
    /// </summary>
    ControllerListenerIp = 6,

    /// <summary>
    /// Идентификатор последнего синхронизированного с сервером набора настроек* 
    /// </summary>
    SettingsGroupId = 7,

    /// <summary>
    /// Ревизия последнего синхронизированного с сервером набора настроек
    /// </summary>
    SettingsRevision = 8,

    /// <summary>
    /// Порог "опознаваемости" сканера*
    /// </summary>
    Threshold = 9,

    /// <summary>
    /// Интервал между синхронизацией MO с MC
    /// </summary>
    SyncronizationTimeout = 10,

    /// <summary>
    /// возобновлять ли закрытые посещения
    /// </summary>
    IsReopenAttendanceModeOn = 11,

    /// <summary>
    /// нужно ли отображать всплывающие оповещения
    /// </summary>
    IsNotificationsOn = 12,

    /// <summary>
    /// какой способ считывания карты использовать - скольжением или нажатием (нажатие изначально использовалось в ТС)
    /// </summary>
    IsUseCardSlideModeOn = 13,

    /// <summary>
    /// Медленное считывание карт, чтобы не было ошибки ридера
    /// </summary>
    IsSlowCardRollModeOn = 14,

    /// <summary>
    /// В диалоговом окне "Проверить обновления" показывать пользователю только те обновления, которые установлены как обязательные для установки.
    /// </summary>
    InstallOnlyRequiredUpdates = 15,

    /// <summary>
    /// Текущая версия приложения
    /// </summary>
    ApplicationVersion = 16,

    /// <summary>
    /// Использовать ли авторизацию по пинкоду
    /// </summary>
    UsePincodeAuthorization = 17,

    /// <summary>
    /// Выбранный язык
    /// </summary>
    SelectedLanguage = 18,

    /// <summary>
    /// Таймаут синхронизации с контроллерами
    /// </summary>
    ControllersSyncronizationTimeout = 19,

    /// <summary>
    /// Таймаут закрытия окна с уведомлениями
    /// </summary>
    NotificationsTimeout = 20,

    /// <summary>
    /// Переводить ли программу в автозагрузку
    /// </summary>
    IsAutoStartupModeOn = 21,

    /// <summary>
    /// Проверять ли длительность посещения для перезакрытия
    /// </summary>
    LimitAttendanceDurationByRoles = 22,

    /// <summary>
    /// Проверять ли все посещения не дожидаясь проверки верификации
    /// </summary>
    AutoCloseAttendance = 23,

    /// <summary>
    /// Start of the working day, exposed by ISettingsProvider as the TimeOnly TimeStartWorkingDate.
    /// </summary>
    TimeStartWorkingDate = 24,

    /// <summary>
    /// End of the working day, the TimeOnly TimeEndWorkingDate on ISettingsProvider.
    /// </summary>
    TimeEndWorkingDate = 25,

    /// <summary>
    /// Exposed on ISettingsProvider as the int RequestTimeout.
    /// </summary>
    RequestTimeout = 26,

    /// <summary>
    /// A flag exposed as a bool on ISettingsProvider, as is the ZK counterpart below.
    /// </summary>
    UseHikvisionControllersToVerifyPermissions = 27,

    UseZKControllersToVerifyPermissions = 28,

    IsCollapseToTaskbarModeOn = 29,

    IsApplicationExitConfiramationModeOn = 30,

    /// <summary>
    /// ISettingsProvider spells the matching property CurrnetTerminalGroupId and types it int?.
    /// </summary>
    CurrentTerminalGroupId = 31,

    /// <summary>
    /// Matched by the int? property CurrnetTerminalId on ISettingsProvider.
    /// </summary>
    CurrentTerminalId = 32,

    PosAutoCloseAttendance = 33,

    /// <summary>
    /// Exposed as the nullable int TerminalSettingsGroupId, with TerminalGroupRevision beside it.
    /// </summary>
    TerminalSettingsGroupId = 34,

    TerminalGroupRevision = 35,

    /// <summary>
    /// Network name, a string on ISettingsProvider; IsSetNetworkNameManualModeOn and the BSSID pair
    /// below are its related settings.
    /// </summary>
    SSID = 36,

    IsSetNetworkNameManualModeOn = 37,

    IsSetNetworkBssidManualModeOn = 38,

    BSSID = 39,

    /// <summary>
    /// Exposed as the string WIFI_PASSWORD on ISettingsProvider.
    /// </summary>
    WIFI_PASSWORD = 40,

    /// <summary>
    /// Exposed as an AttendanceDurationLimitMode value rather than as a number or a flag.
    /// </summary>
    AttendanceDurationLimitMode = 41,
}
