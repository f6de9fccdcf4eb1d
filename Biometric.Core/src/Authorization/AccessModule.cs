namespace Biometric.Core.Authorization;

/// <summary>
/// Модуль программы для которого проводится авторизация
/// </summary>
public enum AccessModule
{
    /// <summary>Настройки</summary>
    Settings,

    /// <summary>Контроллеры</summary>
    Controllers,

    /// <summary>Сотрудники</summary>
    Employees,

    /// <summary>Посещения</summary>
    Attendances,

    /// <summary>Выход из приложения</summary>
    AppExit
}
