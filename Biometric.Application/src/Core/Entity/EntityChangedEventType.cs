/*
 * The kinds of change passed to IEntityProvider's EntityChanged callback.
 */
namespace Biometric.Application.Core.Entity
{
    public enum EntityChangedEventType
    {
        Created,
        Changed,
        Deleted
    }
}
