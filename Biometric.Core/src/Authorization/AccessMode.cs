namespace Biometric.Core.Authorization;

/// <summary>
/// Режим доступа к модулю
/// </summary>
public enum AccessMode
{
    /// <summary>
    /// Чтение настроек
    /// </summary>
    Read,

    /// <summary>
    /// Сохранение настроек
    /// </summary>
    Write
}
