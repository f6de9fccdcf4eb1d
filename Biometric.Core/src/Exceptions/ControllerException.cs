/*
 * An exception with an optional ControllerEditActionStatusCode. The message-only constructor
 * leaves it null, which keeps "no code" distinct from Succsess, whose value is 0.
 */
using Biometric.Core.Enums;
using System;

namespace Biometric.Core.Exceptions
{
    public class ControllerException : Exception
    {
        public ControllerEditActionStatusCode? StatusCode { get; set; }

        public ControllerException(string message)
            : base(message)
        { }

        public ControllerException(string message, ControllerEditActionStatusCode statusCode)
            : base(message)
        {
            StatusCode = statusCode;
        }
    }

}
