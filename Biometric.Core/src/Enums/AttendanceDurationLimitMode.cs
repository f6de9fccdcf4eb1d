namespace Biometric.Core.Enums;

/// <summary>
/// Режим ограничения длительности посещения.
/// </summary>
public enum AttendanceDurationLimitMode
{
    /// <summary>
    /// Ограничение отключено: посещения не закрываются автоматически.
    /// </summary>
    Disabled = 0,

    /// <summary>
    /// Ограничение по концу рабочего дня
    /// </summary>
    CutOnEndWorkingDay = 1,

    /// <summary>
    /// Закрытие посещений в конце рабочего дня
    /// </summary>
    CloseOnEndWorkingDay = 2,

    /// <summary>
    /// Закрытие посещений по роли
    /// </summary>
    CloseByRole = 3,
}
