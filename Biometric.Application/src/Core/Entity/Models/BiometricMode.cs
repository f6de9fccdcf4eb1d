/*
 * Biometric modes numbered from one, with Default at four, not zero.
 */
namespace Biometric.Application.Core.Entity.Models
{
    public enum BiometricMode
    {
        TimeControl = 1,

        Main = 2,

        MultiControl = 3,

        Default = 4,
    }
}
