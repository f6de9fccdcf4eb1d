namespace Biometric.Core.Authorization;

/// <summary>
/// Результат запроса прав доступа
/// </summary>
public enum AccessEventResult
{
    /// <summary>
    /// В доступе отказано
    /// </summary>
    Denied,

    /// <summary>
    /// Доступ разрешен
    /// </summary>
    Granted
}
