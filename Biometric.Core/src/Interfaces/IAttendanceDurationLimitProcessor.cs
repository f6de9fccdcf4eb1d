namespace Biometric.Core.Interfaces;

/// <summary>
/// Враюпер над <see cref="IAttendanceCloseDecisionService"/>. 
/// Предоставляет метод для проверки посещений и закрытия посещений по расписанию.
/// </summary>
public interface IAttendanceDurationLimitProcessor
{
    /// <summary>
    /// Проверяет посещения на необходимость закрытия и выполняет закрытие посещений.
    /// </summary>
    Task VerifyAndCloseAttendancesAsync();
}
