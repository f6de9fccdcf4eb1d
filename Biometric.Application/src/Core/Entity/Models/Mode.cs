/*
 * A two-member mode set, numbered like BiometricMode's first two members.
 */
namespace Biometric.Application.Core.Entity.Models
{
    public enum Mode
    {
        TimeControl = 1,

        Main = 2,
    }
}
