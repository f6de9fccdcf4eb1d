/*
 * Actions a controller event can trigger. Those marked with ButtonLabelType map to CheckIn or
 * CheckOut; None, OpenAttendance and the plain door actions carry no label.
 */
namespace Biometric.Core.Enums;

public enum ControllerEventActionType
{
    None = 0,
    [ButtonLabelType(ButtonLabelType.CheckIn)]
    FrontAuth = 1,
    OpenAttendance = 2,
    [ButtonLabelType(ButtonLabelType.CheckOut)]
    CloseAttendance = 3,
    OpenDoor = 4,
    CloseDoor = 5,
    [ButtonLabelType(ButtonLabelType.CheckIn)]
    OpenAttendanceAndDoor = 6,
    [ButtonLabelType(ButtonLabelType.CheckOut)]
    CloseAttendanceAndDoor = 7,
}
