/*
 * Attendance storage. Lists come back read-only, and single lookups are nullable. Saving a new
 * attendance returns its internal id, updating returns nothing, and saving by the employee's
 * external id is asynchronous. Lookups are by internal id, by POS session (mobile) id, by an
 * employee's last attendance that is not closed, and by the attendance nearest a given time.
 */
using Biometric.Core.Models;

namespace Biometric.Core.Interfaces.Repositories
{
    public interface IAttendanceRepository
    {
        IReadOnlyList<Attendance> GetAllAttendances();

        IReadOnlyList<Attendance> GetAttendancesByEmployeeId(int attendanceId);

        Attendance? GetLastNotClosedAttendanceByEmployeeId(int employeeId);

        Attendance? GetAttendanceByInternalId(int attendanceInternalId);

        /// <summary>
        /// Сохранить посещение в базу данных
        /// </summary>
        /// <param name="attendance">Посещение</param>
        /// <returns>Внутренний id посещения</returns>
        int SaveAttendance(Attendance attendance);

        /// <summary>
        /// Обновить посещение
        /// </summary>
        /// <param name="attendance">Посещение</param>
        void UpdateAttendance(Attendance attendance);

        Task SaveAttendanceByEmployeeExternalId(Attendance attendance);

        Attendance? GetNearestAttendanceByEmployeeId(int id, DateTimeOffset dateTime);

        /// <summary>
        /// Получить посещение по идентификатору сессии (Mobile Id) POS
        /// </summary>
        /// <param name="mobileId">Идентификатор сессии</param>
        /// <returns>Найденное посещение</returns>
        Attendance? GetAttendanceByMobileId(Guid mobileId);
    }
}
