/*
 * An internal exception that formats the entity name and key into its message, for example: Entity
 * "Employee" (42) not found.
 */
using System;

namespace Biometric.Application.Core.Exceptions;

class NotFoundException : Exception
{
    public NotFoundException(string name, object key)
        : base($"Entity \"{name}\" ({key}) not found.") { }
}
