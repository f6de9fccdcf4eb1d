/*
 * An exception built only from a message; it adds no data of its own.
 */
namespace Biometric.Core.Exceptions;

public class LicenseException : Exception
{
    /// <summary>
    /// A correctly worded exception object
    /// </summary>
    /// <param name="message">Exception message</param>
    public LicenseException(string message) : base(message) { }
}
