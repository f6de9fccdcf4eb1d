/*
 * An exception carrying only a message, with no data beyond Exception.
 */
using System;

namespace Biometric.Core.Exceptions
{
    public class ControllerEventException : Exception
    {
        public ControllerEventException(string message)
            : base(message)
        { }
    }
}
