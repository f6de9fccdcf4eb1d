namespace Biometric.Core.Enums;

/// <summary>
/// Открытая дверь
/// </summary>
public enum OpenDoorDirection
{
    /// <summary>
    /// Вперёд
    /// </summary>
    Forward,

    /// <summary>
    /// Назад
    /// </summary>
    Backward
}
