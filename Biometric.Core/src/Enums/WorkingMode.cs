/*
 * Program working modes without explicit numbers, so each value is its position: Default is 0,
 * AccessControl is 5 and Independent is 10.
 */
namespace Biometric.Core.Enums;

/// <summary>
/// Режим работы программы
/// </summary>
public enum WorkingMode
{
    /// <summary>
    /// Мод по умолчанию
    /// </summary>
    Default,

    /// <summary>
    /// Клиентский мод
    /// </summary>
    TimeControl,

    /// <summary>
    /// Основной мод
    /// </summary>
    Main,

    /// <summary>
    /// Мультимод
    /// </summary>
    MultiControl,

    /// <summary>
    /// Интернал мод
    /// </summary>
    Intrenal,

    /// <summary>
    /// Мод контроля доступа
    /// </summary>
    AccessControl,

    /// <summary>
    /// Members from here on continue after AccessControl, so MobileTimeControl is 6.
    /// </summary>
    MobileTimeControl,

    OneWay,

    TwoWay,

    Attendance,

    Independent,
}
