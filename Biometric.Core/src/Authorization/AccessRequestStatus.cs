namespace Biometric.Core.Authorization;

/// <summary>
/// Cтатус запроса авторизации
/// </summary>
public enum AccessRequestStatus
{
    /// <summary>
    /// В процессе авторизации
    /// </summary>
    InPorgress,

    /// <summary>
    /// Авторизация завершена
    /// </summary>
    Completed
}
