/*
 * An exception for controller operations that can carry an edit-action status code along with its
 * message.
 */
using Biometric.Application.Core.Biometric.Controllers.Services;
using System;

namespace Biometric.Application.Core.Exceptions;

public class ControllerException : Exception
{
    /// <summary>
    /// This is null when the message-only constructor is used. Its public setter lets it be
    /// assigned after construction.
    /// </summary>
    public ControllerEditActionStatusCode? StatusCode { get; set; }

    public ControllerException(string message)
        : base(message)
    {
    }

    public ControllerException(string message, ControllerEditActionStatusCode statusCode)
        : base(message)
    {
        StatusCode = statusCode;
    }
}
