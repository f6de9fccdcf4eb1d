/*
 * Kinds of notification event, numbered explicitly from zero to twenty. They cover attendance
 * opening and closing, event processing errors, authorization results, controller start and
 * licensing, connectivity, and synchronization outcomes.
 */
namespace Biometric.Application.Core.Entity.Models
{
    public enum NotificationEventType
    {
        AttendanceOpened = 0,

        AttendanceClosed = 1,

        EventProcessingErrorAlreadyOpened = 2,

        EventProcessingErrorNotFoundAttendance = 3,

        EmployeeAuthorized = 4,

        EmployeeNotAuthorized = 5,

        FingerprintNotRecognized = 6,

        NoActiveControllerFound = 7,

        NotEnoughControllerLicense = 8,

        FailedToStartController = 9,

        NoInternetConnection = 10,

        AuthorizationError = 11,

        UnknownSynchronizationError = 12,

        SynchronizationCompleted = 13,

        UnknownEventProcessingError = 14,

        /// <summary>
        /// The numbers are not grouped by topic: the empty-card processing error comes at fifteen,
        /// after the unknown processing error.
        /// </summary>
        EventProcessingErrorEmptyCard = 15,

        ControllerSuccessfullyStarted = 16,

        ControllersSynchronizationCompletedSuccsessfully = 17,

        ControllersSynchronizationCompletedWithErrors = 18,

        ControllerSynchronizationCompletedWithErrors = 19,

        ControllerSynchronizationCompletedSuccsessfully = 20,
    }
}
