using Biometric.ApiClient.Models;

namespace Biometric.Application.Core.Entity.Models
{
    /// <summary>
    /// Order matters if settings are stored by enum number: add new names only at the end.
    /// </summary>
    public enum SettingName
    {
        /// <summary>
        /// Both are needed to log in to the API successfully.
        /// </summary>
        Login, Password, // попробовать успешно подключиться api авторизоваться

        OrganizationId, // получить отсуда организацию

        /// <summary>
        /// Set once the first login succeeds; until then the settings view stays shown.
        /// </summary>
        IsSuccessfulInitialLogin, // тригер на липкий компонент settings

        LastDbDataUpdateTime,

        ControllerListenerPort,

        ControllerListenerIp,

        SettingsGroupId,

        SettingsRevision,

        /// <summary>
        /// Match threshold for biometric recognition.
        /// </summary>
        Threshold, // порог для для биометрии

        SyncronizationTimeout, // таймер синхронизации

        IsReopenAttendanceModeOn, // флаг, отвечающий за возможность переоткрытия закрытого посещения

        BiometricMode,

        IsNotificationsOn, // флаг, отвечающий за отображение нотификаций

        IsUseCardSlideModeOn, // флаг, отвечающий за то, использовать или нет листание карт

        /// <summary>
        /// Whether cards are taken in turn in a loop.
        /// </summary>
        IsSlowCardRollModeOn, // флаг, отвечающий за то, будут ли браться карты последовательно в цикле

        InstallOnlyRequiredUpdates, // флаг, отвечающий за то, будут устанавливаться ли все обновления или только немедленно требуемые

        ApplicationVersion, // текущая версия приложения

        UsePincodeAuthorization, // флаг, отвечающий за использовать пинкод-режим или обычный

        SelectedLanguage, // текущий язык приложения

        /// <summary>
        /// Reconnection interval for an active controller after a lost connection.
        /// </summary>
        ControllersSyncronizationTimeout, // таймер переподключения к активированному контроллеру в случае разрыва соединения

        NotificationsTimeout, // время, за которое исчезает всплывающее уведомление

        IsAutoStartupModeOn, // флаг, в соответствии с которым мы автоматически стартуем все контроллеры

        /// <summary>
        /// Auto-closes attendances whose closing is assigned to a role.
        /// </summary>
        LimitAttendanceDurationByRoles, // флаг, в соответствии с которым мы автоматически закрываем посещения, закрытие которых возложены на роль

        AutoCloseAttendance, // флаг, в соответствии с которым мы автоматически закрываем посещения по времени

        /// <summary>
        /// Start and end of the daily shift, used with AutoCloseAttendance.
        /// </summary>
        TimeStartWorkingDate, // время начала суточной смены

        TimeEndWorkingDate,  // время конца суточной смены
    }
}
