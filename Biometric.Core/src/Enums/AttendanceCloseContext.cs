namespace Biometric.Core.Enums;

/// <summary>
/// Описывает источник/контекст закрытия посещения.
/// Используется для выбора соответствующей политики закрытия.
/// </summary>
public enum AttendanceCloseContext
{
    /// <summary>
    /// Ручное закрытие пользователем
    /// </summary>
    Manual = 0,

    /// <summary>
    /// Событие от контроллера (автоматическое пропускание)
    /// </summary>
    Controller = 1,

    /// <summary>
    /// Автоматические закрытия/переоткрытия в самом app
    /// </summary>
    Automatic = 2,

    /// <summary>
    /// Мобильный POS. Закрытие происходит отключением сотрудника в мобильном приложении.
    /// </summary>
    Mobile = 3,
}
