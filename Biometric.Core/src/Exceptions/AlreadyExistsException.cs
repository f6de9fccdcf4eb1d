/*
 * The message names the entity and the key, for example: Entity "Role" (5) already exists.
 */
namespace Biometric.Core.Exceptions;

public class AlreadyExistsException(string name, object key)
    : Exception($"Entity \"{name}\" ({key}) already exists.")
{
}
