namespace Biometric.Front.Services
{
    /// <summary>
    /// Объект содержит информацию о статусе операции
    /// </summary>
    public enum AttendanceRequestStatus
    {
        /// <summary>
        /// Смена успешно открыта
        /// </summary>
        Opened = 0,

        /// <summary>
        /// Смена успешно закрыта
        /// </summary>
        Closed = 1,

        /// <summary>
        /// Смена уже открыта.
        /// Запрос получен, но состояние сотрудника не было изменено.
        /// </summary>
        AlredyOpened = 2,

        /// <summary>
        /// Смена уже закрыта.
        /// Запрос получен, но состояние сотрудника не было изменено.
        /// </summary>
        AlredyClosed = 3,

        /// <summary>
        /// Открыть смену не удалось.
        /// Запрос получен, но состояние сотрудника не было изменено.
        /// </summary>
        NotOpened = 4,

        /// <summary>
        /// Закрыть смену не удалось.
        /// Запрос получен, но состояние сотрудника не было изменено.
        /// </summary>
        NotClosed = 5,

        /// <summary>
        /// Непредвиденная ошибка
        /// </summary>
        UnknownError,
    }
}
