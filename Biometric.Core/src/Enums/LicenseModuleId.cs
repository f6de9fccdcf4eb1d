namespace Biometric.Core.Enums;

/// <summary>
/// Лицензионные Id
/// </summary>
public enum LicenseModuleId
{ 
    /// <summary>
    /// Получить ИД устройства
    /// </summary>
    GetIDDevice = 36029701,

    /// <summary>
    /// Получить ИД лица
    /// </summary>
    GetIDFace = 36050118,

    /// <summary>
    /// Получить ИД сервера
    /// </summary>
    GetIDServer = 36029602
}
