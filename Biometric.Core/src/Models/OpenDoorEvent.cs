/*
 * A door-opening instruction: a direction and the moment it expires.
 */
using Biometric.Core.Enums;

namespace Biometric.Core.Models;

public class OpenDoorEvent
{
    public OpenDoorDirection Direction { get; set; }
    public DateTimeOffset ExpirationTime { get; set; }
}
