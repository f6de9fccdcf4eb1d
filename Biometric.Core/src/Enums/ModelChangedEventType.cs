/*
 * Kind of change reported for a model: created, changed or deleted.
 */
namespace Biometric.Core.Enums;

public enum ModelChangedEventType
{
    Created,
    Changed,
    Deleted
}
