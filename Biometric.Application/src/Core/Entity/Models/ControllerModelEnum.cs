/*
 * Supported controller models; Pincode is zero, so it is the default value.
 */
namespace Biometric.Application.Core.Entity.Models
{
    public enum ControllerModelEnum
    {
        Pincode = 0,

        ZK = 1,

        HikVision = 2,
    }
}
