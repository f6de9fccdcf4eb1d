/*
 * Enumerates the modes Hikvision event storage can be set to.
 */
namespace Biometric.Application.Models
{
    public enum HikvisionEventStorageMode
    {
        Regular,
        Time,
        Cycle
    }
}
