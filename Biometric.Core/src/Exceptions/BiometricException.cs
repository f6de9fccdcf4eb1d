/*
 * An exception that may carry a NotificationEventType, set only through its constructors because
 * the setter is private. The message-only constructor leaves it at 0, which is AttendanceOpened.
 */
using Biometric.Core.Enums;

namespace Biometric.Core.Exceptions
{
    public class BiometricException : Exception
    {
        public NotificationEventType NotificationEventType { get; private set; }

        public BiometricException(string message)
            : base(message)
        { }

        public BiometricException(string message, NotificationEventType notificationEventType)
            : base(message)
        {
            NotificationEventType = notificationEventType;
        }
    }
}
