/*
 * Button labels numbered from 1 to 6, so zero, the default value, matches no member.
 */
namespace Biometric.Core.Enums
{
    public enum ButtonLabelType
    {
        CheckIn = 1,
        CheckOut = 2,
        BreakOut = 3,
        BreakIn = 4,
        OvertimeIn = 5,
        OvertimeOut = 6,
    }
}
