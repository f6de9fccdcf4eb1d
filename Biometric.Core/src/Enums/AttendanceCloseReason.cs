/*
 * Reasons recorded when an attendance is closed. Values are explicit, from 0 to 5, so their
 * numbers stay fixed if members are reordered. Unknown (0) is what default(AttendanceCloseReason)
 * yields when no reason has been assigned.
 */
namespace Biometric.Core.Enums;

public enum AttendanceCloseReason
{
    /// <summary>
    /// Причина не указана (legacy / безопасный дефолт)
    /// </summary>
    Unknown = 0,

    /// <summary>
    /// Закрытие по событию с контроллера
    /// </summary>
    ControllerEvent = 1,

    /// <summary>
    /// Превышение максимальной длительности рабочего дня (ограничения рабочего дня)
    /// </summary>
    WorkHoursLimit = 2,

    /// <summary>
    /// Превышение длительности посещения по ролям
    /// </summary>
    RoleDurationLimit = 3,

    /// <summary>
    /// Ручное редактирование
    /// </summary>
    ManualEdit = 4,

    /// <summary>
    /// Мобильный пос. Закрытие происходит отключением сотрудника в мобильном приложении.
    /// </summary>
    MobileEvent = 5,
}
