/*
 * The message reads like Entity "Employee" (7) not found., and a null key prints as empty
 * parentheses.
 */
namespace Biometric.Core.Exceptions;

public class NotFoundException(string name, object key)
    : Exception($"Entity \"{name}\" ({key}) not found.")
{
}
