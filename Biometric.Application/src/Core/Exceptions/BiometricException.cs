/*
 * An exception that can carry a notification event type alongside its message.
 */
using Biometric.Application.Core.Entity.Models;
using System;

namespace Biometric.Application.Core.Exceptions;

public class BiometricException : Exception
{
    /// <summary>
    /// The message-only constructor leaves this at the enum's default value, so an unset type
    /// cannot be told apart from that default member.
    /// </summary>
    public NotificationEventType NotificationEventType { get; private set; }

    public BiometricException(string message)
        : base(message)
    {
    }

    public BiometricException(string message, NotificationEventType notificationEventType)
        : base(message)
    {
        NotificationEventType = notificationEventType;
    }
}
