/*
 * A message-only exception type with no extra data.
 */
using System;

namespace Biometric.Application.Core.Exceptions;

public class LicenseException : Exception
{
    public LicenseException(string message)
        : base(message)
    {
    }
}
