/*
 * A static set of typed setting keys, each a SettingsKey<T> that holds only the setting's name
 * string. The name strings equal the member names of SettingName, so the two can be related by
 * text. The type argument is never used inside SettingsKey. It only tags, at compile time, the
 * kind of value a key is declared for; nothing here reads or converts that value. Keys are created
 * once, when AppSettings is first touched, and are never replaced because every field is static
 * readonly.
 */
namespace Biometric.Core.Enums;
/// <summary>
/// Holds no instance state; every member is a static readonly field, so all callers share the same
/// key objects. SettingsKey does not override Equals, so two keys are equal only when they are the
/// same object. Comparing Name is what matches a key built elsewhere with the same text.
/// </summary>
public class AppSettings
{
    /// <summary>
    /// Имя пользователя (телефон или e-mail)
    /// </summary>
    public static readonly SettingsKey<string> Login = new("Login");

    /// <summary>
    /// Пароль
    /// </summary>
    public static readonly SettingsKey<int> Password = new("Password");

    /// <summary>
    /// Идентификатор организации 
    /// </summary>
    public static readonly SettingsKey<int> OrganizationId = new("OrganizationId");

    /// <summary>
    /// Был ли пройден процесс первичной синхронизации с MC
    /// </summary>
    public static readonly SettingsKey<int> IsSuccessfulInitialLogin = new("IsSuccessfulInitialLogin");

    /// <summary>
    /// Время последнего обновления данных с MC
    /// </summary>
    public static readonly SettingsKey<int> LastDbDataUpdateTime = new("LastDbDataUpdateTime");

    /// <summary>
    /// Порт слущатель контроллера
    /// </summary>
    public static readonly SettingsKey<int> ControllerListenerPort = new("ControllerListenerPort");

    /// <summary>
    /// Ip слущатель контроллера
    /// </summary>
    public static readonly SettingsKey<int> ControllerListenerIp = new("ControllerListenerIp");

    /// <summary>
    /// Идентификатор последнего синхронизированного с сервером набора настроек* 
    /// </summary>
    public static readonly SettingsKey<int> SettingsGroupId = new("SettingsGroupId");

    /// <summary>
    /// Ревизия последнего синхронизированного с сервером набора настроек
    /// </summary>
    public static readonly SettingsKey<int> SettingsRevision = new("SettingsRevision");

    /// <summary>
    /// Порог "опознаваемости" сканера*
    /// </summary>
    public static readonly SettingsKey<int> Threshold = new("Threshold");

    /// <summary>
    /// Интервал между синхронизацией MO с MC
    /// </summary>
    public static readonly SettingsKey<int> SyncronizationTimeout = new("SyncronizationTimeout");

    /// <summary>
    /// возобновлять ли закрытые посещения
    /// </summary>
    public static readonly SettingsKey<int> IsReopenAttendanceModeOn = new("IsReopenAttendanceModeOn");

    /// <summary>
    /// режим работы приложения*
    /// </summary>
    public static readonly SettingsKey<int> BiometricMode = new("BiometricMode");

    /// <summary>
    /// нужно ли отображать всплывающие оповещения
    /// </summary>
    public static readonly SettingsKey<int> IsNotificationsOn = new("IsNotificationsOn");

    /// <summary>
    /// какой способ считывания карты использовать - скольжением или нажатием (нажатие изначально использовалось в ТС)
    /// </summary>
    public static readonly SettingsKey<int> IsUseCardSlideModeOn = new("IsUseCardSlideModeOn");

    /// <summary>
    /// Медленное считывание карт, чтобы не было ошибки ридера
    /// </summary>
    public static readonly SettingsKey<int> IsSlowCardRollModeOn = new("IsSlowCardRollModeOn");

    /// <summary>
    /// В диалоговом окне "Проверить обновления" показывать пользователю только те обновления, которые установлены как обязательные для установки.
    /// </summary>
    public static readonly SettingsKey<int> InstallOnlyRequiredUpdates = new("InstallOnlyRequiredUpdates");

    /// <summary>
    /// Текущая версия приложения
    /// </summary>
    public static readonly SettingsKey<int> ApplicationVersion = new("ApplicationVersion");

    /// <summary>
    /// Использовать ли авторизацию по пинкоду
    /// </summary>
    public static readonly SettingsKey<int> UsePincodeAuthorization = new("UsePincodeAuthorization");

    /// <summary>
    /// Выбранный язык
    /// </summary>
    public static readonly SettingsKey<int> SelectedLanguage = new("SelectedLanguage");

    /// <summary>
    /// Таймаут синхронизации с контроллерами
    /// </summary>
    public static readonly SettingsKey<int> ControllersSyncronizationTimeout = new("ControllersSyncronizationTimeout");

    /// <summary>
    /// Таймаут закрытия окна с уведомлениями
    /// </summary>
    public static readonly SettingsKey<int> NotificationsTimeout = new("NotificationsTimeout");

    /// <summary>
    /// Переводить ли программу в автозагрузку
    /// </summary>
    public static readonly SettingsKey<int> IsAutoStartupModeOn = new("IsAutoStartupModeOn");

    /// <summary>
    /// Проверять ли длительность посещения для перезакрытия
    /// </summary>
    public static readonly SettingsKey<int> LimitAttendanceDurationByRoles = new("LimitAttendanceDurationByRoles");

    /// <summary>
    /// Проверять ли все посещения не дожидаясь проверки верификации
    /// </summary>
    public static readonly SettingsKey<int> AutoCloseAttendance = new("AutoCloseAttendance");

    /// <summary>
    /// Время для закрытия посещения
    /// </summary>
    public static readonly SettingsKey<int> TimeStartWorkingDate = new("TimeStartWorkingDate");
    /// <summary>
    /// Counterpart of TimeStartWorkingDate. Its name string matches SettingName.TimeEndWorkingDate
    /// (25), and ISettingsProvider exposes both working-day bounds as TimeOnly properties.
    /// </summary>
    public static readonly SettingsKey<int> TimeEndWorkingDate = new("TimeEndWorkingDate");

    /// <summary>
    /// Таймаут запросов к API контроллера (camera)
    /// </summary>
    public static readonly SettingsKey<int> RequestTimeout = new("RequestTimeout");

    /// <summary>
    /// Использовать ли камеры для верификации
    /// </summary>
    public static readonly SettingsKey<int> UseHikvisionControllersToVerifyPermissions = new("UseHikvisionControllersToVerifyPermissions");

    /// <summary>
    /// Использовать ли считыватели для верификации
    /// </summary>
    public static readonly SettingsKey<int> UseZKControllersToVerifyPermissions = new("UseZKControllersToVerifyPermissions");

    /// <summary>
    /// Должно ли приложение оставаться в трее при нажатии на X
    /// </summary>
    public static readonly SettingsKey<int> IsCollapseToTaskbarModeOn = new("IsCollapseToTaskbarModeOn");

    /// <summary>
    /// Должно ли приложение выводить подтверждение о закрытии программы
    /// </summary>
    public static readonly SettingsKey<int> IsApplicationExitConfiramationModeOn = new("IsApplicationExitConfiramationModeOn");

    /// <summary>
    /// Key for the current terminal group. ISettingsProvider carries this value as the nullable int
    /// CurrnetTerminalGroupId, so the lack of a value can be expressed as null.
    /// </summary>
    public static readonly SettingsKey<int> CurrentTerminalGroupId = new("CurrentTerminalGroupId");

    /// <summary>
    /// Key for the current terminal, read back through the nullable int CurrnetTerminalId on
    /// ISettingsProvider; its name matches SettingName.CurrentTerminalId (32).
    /// </summary>
    public static readonly SettingsKey<int> CurrentTerminalId = new("CurrentTerminalId");

    /// <summary>
    /// Должно ли приложение закрывать посещения, если нужно закрыть еще одно
    /// </summary>
    public static readonly SettingsKey<int> PosAutoCloseAttendance = new("PosAutoCloseAttendance");
}

/// <summary>
/// An immutable wrapper around a setting name. The name is fixed by the constructor and nothing
/// else is stored, so any number of keys with the same text can exist as separate objects.
/// </summary>
public class SettingsKey<T>
{
    /// <summary>
    /// Get-only, assigned only in the constructor.
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// Stores the given name as is, with no check, so null, empty or duplicate names are all
    /// accepted.
    /// </summary>
    public SettingsKey(string name)
    {
        Name = name;
    }

    /// <summary>
    /// Returns Name, so a key used in string interpolation or concatenation prints as its setting
    /// name; for example, AppSettings.Threshold prints Threshold.
    /// </summary>
    public override string ToString()
    {
        return Name;
    }
}
