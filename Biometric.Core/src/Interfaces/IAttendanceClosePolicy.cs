using Biometric.Core.Enums;
using Biometric.Core.Models;

namespace Biometric.Core.Interfaces;

/// <summary>
/// Политики для принятия решения по закрытию посещения.
/// </summary>
public interface IAttendanceClosePolicy
{
    /// <summary>
    /// Режим, связанный с данной политикой.
    /// </summary>
    AttendanceDurationLimitMode Mode { get; }

    /// <summary>
    /// Причина закрытия посещения, соответствующая данной политике.
    /// </summary>
    AttendanceCloseReason CloseReason { get; }

    /// <summary>
    /// Проверяет необходимость закрытия посещения.
    /// </summary>
    /// <param name="attendance">Посещение для проверки</param>
    /// <param name="settings">Настройки</param>
    /// <returns>Время закрытия посещения (nullable)</returns>
    DateTimeOffset? GetCloseTime(Attendance attendance, ISettingsProvider settings);
}
