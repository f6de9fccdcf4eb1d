using Biometric.Core.Enums;
using Biometric.Core.Models;

namespace Biometric.Core.Interfaces;

/// <summary>
/// Принимает финальное решение по закрытию посещения.
/// </summary>
public interface IAttendanceCloseDecisionService
{
    /// <summary>
    /// Проверяет, следует ли закрыть посещение.
    /// </summary>
    /// <param name="attendance">Посещение для проверки</param>
    /// <param name="closeTime">Время закрытия посещения (nullable)</param>
    /// <param name="context">Контекст закрытия посещения</param>
    /// <returns>Объект <see cref="AttendanceCloseDecision"/> с информацией о том, нужно ли закрывать посещение, и о причине</returns>
    AttendanceCloseDecision MakeDecision(Attendance attendance, DateTimeOffset? closeTime, AttendanceCloseContext context);
}
