namespace Biometric.Core.Enums;

/// <summary>
/// Модель контроллера
/// </summary>
public enum ControllerModelEnum
{
    /// <summary>
    /// Клавиатура пинкода
    /// </summary>
    Pincode,

    /// <summary>
    /// Контроллер ZK
    /// </summary>
    ZK,

    /// <summary>
    /// Контроллер Hikvision
    /// </summary>
    HikVision,

    /// <summary>
    /// Контроллер IronLogic
    /// </summary>
    IronLogic,

    /// <summary>
    /// Контроллер N2k
    /// </summary>
    N2k
}
